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

        // the 1:1 chat (URL_CHAT_BUDDY; no member list) as the chat code names it
        [Description("S")]
        buddy = single,

        [Description("S")]
        Buddy = single,

        [Description("S")]
        c2c = single,

        [Description("S")]
        INSTANT = single,
    }
}
