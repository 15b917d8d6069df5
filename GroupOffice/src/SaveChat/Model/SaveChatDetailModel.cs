/*
 * One saved chat's fields as read by GetSaveChatDetail, all strings. These plain properties raise
 * no change notifications.
 */
using GroupOffice.Common;

namespace GroupOffice.SaveChat.Model
{
    class SaveChatDetailModel : DataContextBase
    {
        
        public string ChatSeq { get; set; }
        public string ChatType { get; set; }
        public string ChatMember { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string SaveAt { get; set; }
    }
}
