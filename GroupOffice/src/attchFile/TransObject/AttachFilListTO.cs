using GroupOffice.Chat.TransObject;
using GroupOffice.Common;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GroupOffice.AttchFile.TransObject
{
    /// <remarks>채팅방의 첨부 파일/이미지 목록 응답: 파일 메세지 목록 (오래된 것부터)</remarks>
    [DataContract]
    public class AttachFilListTO : BaseTransObject
    {
        [DataMember]
        public List<ChatHistoryData> data { get; set; }
    }

    /// <remarks>첨부 목록 요청: criteriaMessageId 이전 size 개</remarks>
    class AttachFileListReqTO : BaseReqTransObject
    {
        /// <summary>
        /// All members are strings. MakeListReqTO puts the ChatType name in roomType and the count
        /// as text in size.
        /// </summary>
        public string roomType { get; set; }
        public string size { get; set; }
        public string userSeq { get; set; }
        public string criteriaMessageId { get; set; }
    }
}
