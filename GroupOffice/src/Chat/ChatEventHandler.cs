/*
 * A process-wide relay for chat changes: notyReflashRecentChatPage and notyChatContent raise
 * Notify and ChatNotify synchronously on the caller's thread for every subscriber. The events
 * start with an empty delegate, so raising them needs no null check.
 */
using GroupOffice.Define;

namespace GroupOffice.Chat
{
    /// <summary>
    /// 최근 대화 목록에 대화 변경을 알린다.
    /// </summary>
    public class ChatEventHandler
    {
        public delegate void EventHandler(string chatName);
        public delegate void ChatContentHandler(ChatType chatType, string chatSeq, string message, bool isNew);

        public event EventHandler Notify = delegate { };
        public event ChatContentHandler ChatNotify = delegate { };

        /// <summary>
        /// Created together with the type, so Instance always returns the same object.
        /// </summary>
        private static ChatEventHandler mInstance = new ChatEventHandler();

        public static ChatEventHandler Instance()
        {
            return mInstance;
        }

        public void notyReflashRecentChatPage(string chatName)
        {
            Notify(chatName);
        }

        public void notyChatContent(ChatType chatType, string chatSeq, string message, bool isNew)
        {
            ChatNotify(chatType, chatSeq, message, isNew);
        }
    }
}
