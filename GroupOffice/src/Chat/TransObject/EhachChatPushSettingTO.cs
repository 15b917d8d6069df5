/*
 * Empty serializable data contract that adds nothing to BaseTransObject.
 */
using System;
using System.Runtime.Serialization;
using GroupOffice.Common;

namespace GroupOffice.Chat.TransObject
{
    [Serializable]
    [DataContract]
    class EhachChatPushSettingTO : BaseTransObject
    {
    }
}
