/*
 * Chat kinds, each mapped by its Description to a one-letter code.
 */
using System.ComponentModel;

namespace GroupOffice.Define
{
    public enum ChatType
    {
        [Description("S")]
        single,

        [Description("M")]
        room,

        [Description("P")]
        pubsub,
    }
}
