/*
 * Turns a recent-chat list response into display items. ConvertFromTO walks each ChatListData row
 * and picks a ChatRoomItem, ChatPubItem or ChatSingleItem by the roomType string. It copies the
 * fields common to all three and adds the item to Children, a CompositeCollection. ChatBaseItem
 * carries the shared fields: message, createdTime and unReadCountVisibility pass their names to
 * OnPropertyChanged when set, while userSeq, originChatRoomName and unReadCount do not.
 */
using System.Windows;
using System.Windows.Data;
using GroupOffice.Chat.TransObject;
using GroupOffice.Common;
using GroupOffice.Define;
using GroupOffice.Util;

namespace GroupOffice.Chat.Model
{
    /// <summary>
    /// 최근 대화 목록
    /// </summary>
    public class ChatListModel
    {
        public CompositeCollection Children { get; set; }

        public ChatListModel()
        {
            Children = new CompositeCollection();
        }

        public static ChatListModel ConvertFromTO(ChatListTO transObject)
        {
            ChatListModel model = new ChatListModel();
            // A missing data list yields an empty model rather than null; transObject itself must
            // be non-null or the check throws.
            if (transObject.data == null)
            {
                return model;
            }
            foreach (ChatListData cld in transObject.data)
            {
                ChatBaseItem item;
                // roomType is compared with the enum names "room" and "pubsub" case-sensitively.
                // Any other value, including null, falls to the single-chat branch, where chatSeq
                // becomes buddySeq.
                if (ChatType.room.ToString().Equals(cld.roomType))
                {
                    ChatRoomItem room = new ChatRoomItem();
                    room.roomSeq = cld.chatSeq;
                    room.joinYn = cld.joinYn;
                    item = room;
                }
                else if (ChatType.pubsub.ToString().Equals(cld.roomType))
                {
                    ChatPubItem pub = new ChatPubItem();
                    pub.pubsubSeq = cld.chatSeq;
                    pub.sendUserSeq = cld.sendUserSeq;
                    item = pub;
                }
                else
                {
                    ChatSingleItem single = new ChatSingleItem();
                    single.buddySeq = cld.chatSeq;
                    item = single;
                }
                item.userSeq = cld.userSeq;
                item.originChatRoomName = cld.chatRoomName;
                item.message = cld.message;
                // createdAt goes through TimeUtil.GetSocialTime, while unReadCount is kept as the
                // raw string next to the derived visibility.
                item.createdTime = TimeUtil.GetSocialTime(cld.createdAt);
                item.unReadCount = cld.unReadCount;
                int count;
                // The badge shows only when unReadCount parses as an integer above zero: "3" gives
                // Visible, while "0", null or "abc" give Collapsed.
                item.unReadCountVisibility = (int.TryParse(cld.unReadCount, out count) && count > 0) ? Visibility.Visible : Visibility.Collapsed;
                model.Children.Add(item);
            }
            return model;
        }
    }

    public class ChatBaseItem : DataContextBase
    {
        public string userSeq { get; set; }
        public string originChatRoomName { get; set; }
        public string unReadCount { get; set; }

        private string messageV;
        public string message
        {
            get { return messageV; }
            set { messageV = value; OnPropertyChanged("message"); }
        }

        private string createdTimeV;
        public string createdTime
        {
            get { return createdTimeV; }
            set { createdTimeV = value; OnPropertyChanged("createdTime"); }
        }

        private Visibility unReadCountVisibilityV;
        public Visibility unReadCountVisibility
        {
            get { return unReadCountVisibilityV; }
            set { unReadCountVisibilityV = value; OnPropertyChanged("unReadCountVisibility"); }
        }
    }

    public class ChatRoomItem : ChatBaseItem
    {
        public string roomSeq { get; set; }
        public string joinYn { get; set; }
    }

    public class ChatSingleItem : ChatBaseItem
    {
        public string buddySeq { get; set; }
    }

    public class ChatPubItem : ChatBaseItem
    {
        public string pubsubSeq { get; set; }
        public string sendUserSeq { get; set; }
    }
}
