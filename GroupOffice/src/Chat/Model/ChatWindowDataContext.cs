/*
 * Holds the values a chat window's view reads. The chat type and sequence are plain
 * auto-properties that report nothing when changed. Title, room label, member count, member image,
 * company name, hidden-chat image and message, and the push setting each pass their name to
 * OnPropertyChanged from their setter.
 */
using GroupOffice.Common;
using GroupOffice.Define;

namespace GroupOffice.Chat.Model
{
    /// <summary>
    /// ChatWindow 의 DataContext
    /// </summary>
    public class ChatWindowDataContext : DataContextBase
    {
        public ChatType mChatType { get; set; }

        public string ChatSeq { get; set; }

        private string chatTitleV;
        public string ChatTitle
        {
            get { return chatTitleV; }
            set { chatTitleV = value; OnPropertyChanged("ChatTitle"); }
        }

        private string roomLabelV;
        public string RoomLabel
        {
            get { return roomLabelV; }
            set { roomLabelV = value; OnPropertyChanged("RoomLabel"); }
        }

        /// <summary>
        /// MemberCount is held as a string, so any counting or formatting is done before
        /// assignment.
        /// </summary>
        private string memberCountV;
        public string MemberCount
        {
            get { return memberCountV; }
            set { memberCountV = value; OnPropertyChanged("MemberCount"); }
        }

        private string memberImageV;
        public string MemberImage
        {
            get { return memberImageV; }
            set { memberImageV = value; OnPropertyChanged("MemberImage"); }
        }

        private string companyNameV;
        public string CompanyName
        {
            get { return companyNameV; }
            set { companyNameV = value; OnPropertyChanged("CompanyName"); }
        }

        private string hiddenChatMemberImageV;
        public string HiddenChatMemberImage
        {
            get { return hiddenChatMemberImageV; }
            set { hiddenChatMemberImageV = value; OnPropertyChanged("HiddenChatMemberImage"); }
        }

        private string hiddenChatMessageV;
        public string HiddenChatMessage
        {
            get { return hiddenChatMessageV; }
            set { hiddenChatMessageV = value; OnPropertyChanged("HiddenChatMessage"); }
        }

        /// <summary>
        /// PushSetting starts true and reads true until something assigns false. Setters make no
        /// equality check, so assigning the current value still calls OnPropertyChanged.
        /// </summary>
        private bool pushSettingV = true;
        public bool PushSetting
        {
            get { return pushSettingV; }
            set { pushSettingV = value; OnPropertyChanged("PushSetting"); }
        }
    }
}
