/*
 * Holds one page of saved-chat rows for display. SaveChatListModel keeps SaveChatListItem objects
 * in a WPF CompositeCollection, which the list and search queries fill through AddItem in query
 * order, newest first. Every display property setter on an item calls DataContextBase's
 * OnPropertyChanged with its own name, so bound views can pick up a changed title or other field.
 */
using GroupOffice.Common;
using System.Windows.Data;

namespace GroupOffice.SaveChat.Model
{
    class SaveChatListModel
    {
        public CompositeCollection Children { get; set; }

        public SaveChatListModel()
        {
            Children = new CompositeCollection();
        }

        public void AddItem(SaveChatListItem item)
        {
            Children.Add(item);
        }
    }

    class SaveChatListItem : DataContextBase
    {
        private string chatType;
        private string chatMember;
        private string saveAt;
        private string title;
        private string thumbnail;

        /// <summary>
        /// The row id as text. Unlike the properties below, setting it sends no notification.
        /// </summary>
        public string Id { get; set; }

        public string ChatType
        {
            get { return chatType; }
            set
            {
                // Each setter notifies even when the new value equals the old one.
                chatType = value;
                OnPropertyChanged("ChatType");
            }
        }

        public string ChatMember
        {
            get { return chatMember; }
            set
            {
                chatMember = value;
                OnPropertyChanged("ChatMember");
            }
        }

        public string SaveAt
        {
            get { return saveAt; }
            set
            {
                saveAt = value;
                OnPropertyChanged("SaveAt");
            }
        }

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                OnPropertyChanged("Title");
            }
        }

        public string Thumbnail
        {
            get { return thumbnail; }
            set
            {
                thumbnail = value;
                OnPropertyChanged("Thumbnail");
            }
        }
    }
}
