/*
 * Data contracts for chat service responses. ChatListTO pairs a PageData page with ChatListData
 * rows that ChatListModel converts, and ChatMemberTO carries ChatMemberData for ChatMemberModel.
 * CreateRoomTO and SendMessageTO each wrap a single id. InvitedRoomTO, LeaveRoomTO, ReadConfirmTO
 * and RemoveChatHistoryTO declare no members, so only what BaseTransObject defines is read from
 * those replies.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GroupOffice.Common;

namespace GroupOffice.Chat.TransObject
{
    [Serializable]
    [DataContract]
    public class ChatListTO : BaseTransObject
    {
        [DataMember]
        public PageData page { get; set; }
        [DataMember]
        public List<ChatListData> data { get; set; }
    }

    /// <summary>
    /// 최근 대화 목록 한 줄 (roomType: single / room / pubsub)
    /// </summary>
    [Serializable]
    [DataContract]
    public class ChatListData
    {
        /// <summary>
        /// roomType decides which item ChatListModel builds, and chatSeq is reused as the room,
        /// pubsub or buddy sequence depending on it.
        /// </summary>
        [DataMember]
        public string roomType { get; set; }
        [DataMember]
        public string chatSeq { get; set; }
        [DataMember]
        public string userSeq { get; set; }
        [DataMember]
        public string sendUserSeq { get; set; }
        [DataMember]
        public string chatRoomName { get; set; }
        /// <summary>
        /// unReadCount is a string; ChatListModel shows the badge only when it parses to a positive
        /// integer.
        /// </summary>
        [DataMember]
        public string unReadCount { get; set; }
        [DataMember]
        public string joinYn { get; set; }
        [DataMember]
        public string message { get; set; }
        [DataMember]
        public string createdAt { get; set; }
    }

    [Serializable]
    [DataContract]
    public class ChatMemberTO : BaseTransObject
    {
        [DataMember]
        public List<ChatMemberData> data { get; set; }
    }

    [Serializable]
    [DataContract]
    public class ChatMemberData
    {
        [DataMember]
        public string memberSeq { get; set; }
        [DataMember]
        public string memberName { get; set; }
        /// <summary>
        /// memberImage is a path that ChatMemberModel prefixes with the default server URL.
        /// </summary>
        [DataMember]
        public string memberImage { get; set; }
        [DataMember]
        public string jobTitle { get; set; }
    }

    [Serializable]
    [DataContract]
    public class CreateRoomTO : BaseTransObject
    {
        [DataMember]
        public CreateRoomData data { get; set; }
    }

    [Serializable]
    [DataContract]
    public class CreateRoomData
    {
        [DataMember]
        public string roomSeq { get; set; }
    }

    [Serializable]
    [DataContract]
    public class SendMessageTO : BaseTransObject
    {
        [DataMember]
        public SendMessageData data { get; set; }
    }

    [Serializable]
    [DataContract]
    public class SendMessageData
    {
        /// <summary>
        /// This id is the only value a send reply carries beyond BaseTransObject.
        /// </summary>
        [DataMember]
        public string messageId { get; set; }
    }

    [Serializable]
    [DataContract]
    public class InvitedRoomTO : BaseTransObject
    {
    }

    [Serializable]
    [DataContract]
    public class LeaveRoomTO : BaseTransObject
    {
    }

    [Serializable]
    [DataContract]
    public class ReadConfirmTO : BaseTransObject
    {
    }

    [Serializable]
    [DataContract]
    public class RemoveChatHistoryTO : BaseTransObject
    {
    }
}
