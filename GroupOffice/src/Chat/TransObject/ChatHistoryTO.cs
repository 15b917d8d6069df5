/*
 * Data contracts for a chat-history response. ChatHistoryTO wraps a list of ChatHistoryData
 * messages and an ExtParameter carrying the room name and push flag. Each message may carry one
 * ChatHistoryAttache for an attached file.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GroupOffice.Common;

namespace GroupOffice.Chat.TransObject
{
    /// <summary>
    /// 대화 내역 (history / range / search 응답)
    /// </summary>
    [Serializable]
    [DataContract]
    public class ChatHistoryTO : BaseTransObject
    {
        /// <summary>
        /// data and extParameter are serialized members. isSearchMessage below has no DataMember
        /// attribute, so data-contract serialization skips it and it holds only what the client
        /// sets.
        /// </summary>
        [DataMember]
        public List<ChatHistoryData> data { get; set; }
        [DataMember]
        public ExtParameter extParameter { get; set; }
    }

    [Serializable]
    [DataContract]
    public class ChatHistoryData
    {
        [DataMember]
        public string messageId { get; set; }
        [DataMember]
        public string message { get; set; }
        [DataMember]
        public string messageType { get; set; }
        [DataMember]
        public string createdAt { get; set; }
        [DataMember]
        public string sendUserSeq { get; set; }
        [DataMember]
        public string sendUserName { get; set; }
        [DataMember]
        public string targetUserName { get; set; }
        [DataMember]
        public string userImage { get; set; }
        /// <summary>
        /// needConfirmCount arrives as a string, not a number, so any arithmetic on it needs
        /// parsing first.
        /// </summary>
        [DataMember]
        public string needConfirmCount { get; set; }
        [DataMember]
        public string[] confirmUsers { get; set; }
        [DataMember]
        public ChatHistoryAttache attache { get; set; }

        /** 검색으로 찾은 메시지 (client only) */
        public bool isSearchMessage { get; set; }
    }

    [Serializable]
    [DataContract]
    public class ChatHistoryAttache
    {
        [DataMember]
        public string id { get; set; }
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string size { get; set; }
        [DataMember]
        public string encrypt { get; set; }
        [DataMember]
        public string thumbSmall { get; set; }
    }

    [Serializable]
    [DataContract]
    public class ExtParameter
    {
        [DataMember]
        public string chatRoomName { get; set; }
        /// <summary>
        /// usePush is a bool here, while ChatMessageTO carries its usePush as a string.
        /// </summary>
        [DataMember]
        public bool usePush { get; set; }
    }
}
