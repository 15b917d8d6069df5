/*
 * Request parameter objects for chat calls, all deriving from BaseReqTransObject. The four classes
 * without a modifier are internal and carry only strings. CreateRoomReqTO and InvitedRoomReqTO are
 * public and start with an empty list, so callers can Add sequences without a null check.
 */
using System.Collections.Generic;
using GroupOffice.Common;

namespace GroupOffice.Chat.TransObject
{
    class ChatListReqTO : BaseReqTransObject
    {
        public string offset { get; set; }
        public string page { get; set; }
        public string keyword { get; set; }
    }

    class ChatHistoryRangeReqTO : BaseReqTransObject
    {
        public string roomSeq { get; set; }
        public string roomType { get; set; }
        /// <summary>
        /// arrow, size and criteriaMessageId are strings like every field here, so any number is
        /// formatted by the caller before assignment.
        /// </summary>
        public string arrow { get; set; }
        public string size { get; set; }
        public string userSeq { get; set; }
        public string criteriaMessageId { get; set; }
    }

    class ChatHistorySearchReqTO : BaseReqTransObject
    {
        public string offset { get; set; }
        public string page { get; set; }
        public string keyword { get; set; }
        public string roomType { get; set; }
        public string chatSeq { get; set; }
    }

    class SendMessageReqTO : BaseReqTransObject
    {
        public string message { get; set; }
        public string attId { get; set; }
        public string cmid { get; set; }
        public string userSeq { get; set; }
        public string resource { get; set; }
    }

    /// <summary>
    /// 대화방 생성 (나를 제외한 멤버)
    /// </summary>
    public class CreateRoomReqTO : BaseReqTransObject
    {
        /// <summary>
        /// The setter can replace the list, including with null, which drops the empty list the
        /// constructor created.
        /// </summary>
        public List<string> memberSeq { get; set; }

        public CreateRoomReqTO()
        {
            memberSeq = new List<string>();
        }
    }

    public class InvitedRoomReqTO : BaseReqTransObject
    {
        public List<string> buddySeq { get; set; }

        public InvitedRoomReqTO()
        {
            buddySeq = new List<string>();
        }
    }
}
