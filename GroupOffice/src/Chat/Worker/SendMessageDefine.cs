/*
 * Defines the states an outgoing chat message passes through and its kinds; each kind carries a
 * one-letter Description code.
 */
using GroupOffice.Service;
using System.ComponentModel;


namespace GroupOffice.Chat.Worker
{
    public enum SendMessageStatus
    {
        Success,

        SemiSuccess,

        Uploading,

        Sending,

        Fail,

        Cancel
    }

    public enum SendMessageType
    {
        [Description("T")]
        Text,
        [Description("F")]
        File
    }


}
