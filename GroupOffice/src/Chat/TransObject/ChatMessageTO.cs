/*
 * Describes the JSON body of a chat message. It holds type and subtype strings, a ChatMessageFrom
 * sender, target fields, an optional ChatMessageFile and a pair of confirmed message ids.
 * DeserializeJson hands the text to the generic DeserializeJson of BaseTransObject, and
 * GetLogString flattens the routing fields into one line for logging.
 */
using System;
using System.Runtime.Serialization;
using GroupOffice.Common;

namespace GroupOffice.Chat.TransObject
{
    /// <summary>
    /// XMPP chat 메시지 body(JSON)
    /// </summary>
    [Serializable]
    [DataContract]
    public class ChatMessageTO : BaseTransObject
    {
        /// <summary>
        /// The constants are plain strings. This class does not restrict type or subtype to them,
        /// so a value outside the set stays as deserialized and must be handled by whoever compares
        /// it.
        /// </summary>
        public const string TYPE_CHAT = "CHAT";
        public const string TYPE_CONFIRM = "CONFIRM";
        public const string TYPE_PRESENCE = "PRESENCE";

        public const string SUBTYPE_SINGLE = "SINGLE";
        public const string SUBTYPE_GROUP = "GROUP";
        public const string SUBTYPE_PUBSUB = "PUBSUB";
        public const string SUBTYPE_ROOMJOIN = "ROOMJOIN";
        public const string SUBTYPE_ROOMLEAVE = "ROOMLEAVE";
        public const string SUBTYPE_ROOMKICKOUT = "ROOMKICKOUT";

        [DataMember]
        public string type { get; set; }
        [DataMember]
        public string subtype { get; set; }
        [DataMember]
        public ChatMessageFrom from { get; set; }
        [DataMember]
        public string to { get; set; }
        [DataMember]
        public string toSeq { get; set; }
        [DataMember]
        public string toName { get; set; }
        [DataMember]
        public string senderSeq { get; set; }
        [DataMember]
        public string messageId { get; set; }
        [DataMember]
        public string resource { get; set; }
        [DataMember]
        public string usePush { get; set; }
        [DataMember]
        public ChatMessageFile file { get; set; }
        [DataMember]
        public string confirmedBeginMessageId { get; set; }
        [DataMember]
        public string confirmedEndMessageId { get; set; }

        public static ChatMessageTO DeserializeJson(string body)
        {
            return DeserializeJson<ChatMessageTO>(body);
        }

        public string GetLogString()
        {
            // A null from prints as an empty sender, and other null fields concatenate as empty
            // strings, so the method does not throw on a partly filled message. Example: type
            // CHAT, subtype SINGLE, no from, toSeq 7 gives "type=CHAT, subtype=SINGLE, from=,
            // toSeq=7, messageId=, resource=".
            return "type=" + type + ", subtype=" + subtype + ", from=" + (from == null ? "" : from.userSeq)
                + ", toSeq=" + toSeq + ", messageId=" + messageId + ", resource=" + resource;
        }
    }

    [Serializable]
    [DataContract]
    public class ChatMessageFrom
    {
        [DataMember]
        public string userSeq { get; set; }
        [DataMember]
        public string userName { get; set; }
        [DataMember]
        public string userImg { get; set; }
        [DataMember]
        public string userPosition { get; set; }
        [DataMember]
        public string companyId { get; set; }
    }

    [Serializable]
    [DataContract]
    public class ChatMessageFile
    {
        [DataMember]
        public string fileId { get; set; }
        [DataMember]
        public string fileName { get; set; }
        [DataMember]
        public string filePhotoPath { get; set; }
    }
}
