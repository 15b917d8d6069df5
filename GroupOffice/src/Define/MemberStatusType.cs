/*
 * Member off/on status, carrying Description codes "0" and "1" respectively.
 */
using System.ComponentModel;

namespace GroupOffice.Define
{
    public enum MemberStatusType
    {
        [Description("0")]
        Off,

        [Description("1")]
        On
    }
}
