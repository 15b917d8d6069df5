/*
 * The data contract for the JSON body of an XMPP headline message. It declares AUTH and NOTE
 * constants for the type field, and DeserializeJson forwards to the generic BaseTransObject helper
 * with this type.
 */
using System;
using System.Runtime.Serialization;
using GroupOffice.Common;

namespace GroupOffice.Service.TransObject
{
    /// <summary>
    /// XMPP headline 메시지 body(JSON) : 알림, 쪽지, 다른 PC 로그인(auth)
    /// </summary>
    [Serializable]
    [DataContract]
    public class NotiMessageTO : BaseTransObject
    {
        public const string TYPE_AUTH = "AUTH";
        public const string TYPE_NOTE = "NOTE";

        [DataMember]
        public string type { get; set; }
        [DataMember]
        public string sessionId { get; set; }
        [DataMember]
        public string linkUrl { get; set; }

        public static NotiMessageTO DeserializeJson(string body)
        {
            return DeserializeJson<NotiMessageTO>(body);
        }
    }
}
