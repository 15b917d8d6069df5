/*
 * The caller-supplied fields of a chat to save. InsertChat adds the host, user id and save time
 * itself.
 */
namespace GroupOffice.SaveChat.Model
{
    public class SaveChatEntity
    {
        public string ChatMember { get; set; }
        public string ChatType { get; set; }
        public string ChatSeq { get; set; }
        public string Thumbnail { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
    }
}
