/*
 * Finds, closes and names chat windows by a string key kept in each WPF window's Tag, so a caller
 * can look up an already open chat window. GetChatWindowUniqueName builds the key. GetChatWindow
 * scans the application's open windows for an exact Tag match, and CloseChatWindow closes that
 * match if there is one. AllCloseChatWindow closes every window whose Tag contains the prefix.
 */
using System;
using System.Windows;
using GroupOffice.Define;
using GroupOffice.Util;

namespace GroupOffice.Chat
{
    /// <summary>
    /// 열려 있는 대화창 (Tag = "CW-" + 대화종류 + chatSeq [+ 내 userSeq])
    /// </summary>
    public class ChatWindowManager
    {
        /// <summary>
        /// A room key is the prefix, the type description and chatSeq. Other types append userId
        /// with no separator, so chatSeq "12" and userId "7" give a key ending in "127".
        /// </summary>
        public static string GetChatWindowUniqueName(ChatType chatType, string chatSeq, string userId)
        {
            if (chatType == ChatType.room)
            {
                return "CW-" + DefineString.GetDescription<ChatType>(chatType) + chatSeq;
            }
            return "CW-" + DefineString.GetDescription<ChatType>(chatType) + chatSeq + userId;
        }

        public static ChatWindow GetChatWindow(ChatType chatType, string chatSeq, string userId)
        {
            string name = GetChatWindowUniqueName(chatType, chatSeq, userId);
            foreach (Window item in Application.Current.Windows)
            {
                if (item.Tag != null && item.Tag.ToString().Equals(name))
                {
                    // Returns null when a window with this key exists but is not a ChatWindow.
                    return item as ChatWindow;
                }
            }
            return null;
        }

        public static void CloseChatWindow(ChatType chatType, string chatSeq, string userSeq)
        {
            ChatWindow cw = GetChatWindow(chatType, chatSeq, userSeq);
            if (cw != null)
            {
                cw.Close();
            }
        }

        public static void AllCloseChatWindow()
        {
            try
            {
                foreach (Window item in Application.Current.Windows)
                {
                    // This is a substring match, so it closes any window whose Tag contains "CW-"
                    // anywhere, not only keys built by GetChatWindowUniqueName.
                    if (item.Tag != null && item.Tag.ToString().Contains("CW-"))
                    {
                        item.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop, so any windows not yet reached stay open and the
                // error is only logged.
                Logger.writeError("AllCloseChatWindow Exception " + ex.Message);
            }
        }
    }
}
