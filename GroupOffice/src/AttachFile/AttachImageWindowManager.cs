/*
 * Finds, opens and closes image-attachment windows by giving each one a string key in its Tag and
 * scanning the application's open windows for that key. GetAttachImageWindowUniqueName builds the
 * key, and GetAttachImageWindow compares each window's Tag against it. ShowAttachImageWindow
 * reuses a matching window or creates a new AttachImageWindow, whose constructor sets the same key
 * as its Tag. AllCloseAttachImageWindow closes every window whose Tag contains the shared "AIW-"
 * prefix.
 */
using GroupOffice.AttachFile;
using GroupOffice.attchFile;
using GroupOffice.Chat.Model;
using GroupOffice.Common.BaseWindow;
using GroupOffice.Define;
using GroupOffice.Util;
using System;
using System.Windows.Controls;

namespace GroupOffice.AttachFile
{
    class AttachImageWindowManager
    {

        /// <summary>
        /// Room chats leave out the user sequence, so every user in one room maps to the same key;
        /// other chat types append it. For example, chatSeq "12" and user "7" in a non-room chat
        /// give "AIW-" + the type's description + "127".
        /// </summary>
        public static String GetAttachImageWindowUniqueName(ChatType chatType, String chatSeq, String chatUserSeq)
        {
            if (chatType == ChatType.room)
            {
                return "AIW-" + DefineString.GetDescription<ChatType>(chatType) + chatSeq;
            }
            return "AIW-" + DefineString.GetDescription<ChatType>(chatType) + chatSeq + chatUserSeq;
        }

        /// <summary>
        /// Returns true only when a new window was created; an existing window is brought back and
        /// focused instead, and false is returned.
        /// </summary>
        internal bool ShowAttachImageWindow(System.Windows.Window parent, ChatWindowDataContext mDataCtx, String chatRoomName, string chatUserSeq)
        {
           
            var isNewWindow = false;
            AttachImageWindow imaegeViewer = GetAttachImageWindow(mDataCtx.mChatType, mDataCtx.ChatSeq, chatUserSeq);
            if (imaegeViewer == null)
            {
                isNewWindow = true;
                
                imaegeViewer = new AttachImageWindow(parent, mDataCtx, mDataCtx.ChatSeq, chatRoomName, chatUserSeq);
                imaegeViewer.Show();
                imaegeViewer.Focus();
                imaegeViewer.Activate();
            }
            else
            {
                // A minimized window is restored to Normal before activation so that it actually
                // becomes visible.
                imaegeViewer.WindowState = System.Windows.WindowState.Normal;
                imaegeViewer.Activate();
                imaegeViewer.Focus();
            }

            return isNewWindow;
        }

        public static AttachImageWindow GetAttachImageWindow(ChatType chatType, String chatSeq, String chatUserSeq)
        {
            AttachImageWindow returnAttachWindow = null;
            // Returns the first window whose Tag string equals the key, or null when none matches.
            foreach (System.Windows.Window window in System.Windows.Application.Current.Windows)
            {
                if (window.Tag != null && window.Tag.ToString().Equals(GetAttachImageWindowUniqueName(chatType, chatSeq, chatUserSeq)))
                {
                    // The `as` cast yields null if a window with a matching Tag is not an
                    // AttachImageWindow.
                    returnAttachWindow = window as AttachImageWindow;
                    break;
                }
            }

            return returnAttachWindow;
        }

        public static void AllCloseAttachImageWindow()
        {
            // An exception during the loop is logged and stops it, so windows later in the
            // collection stay open.
            try
            {
                foreach (System.Windows.Window window in System.Windows.Application.Current.Windows)
                {
                    if(window.Tag != null) { 
                        // This uses Contains rather than an exact key, so windows for every chat
                        // and user are closed.
                        if (window.Tag.ToString().Contains("AIW-"))
                        {
                            window.Close();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.writeError("AllCloseImageAttachFileWindow Exception " + e.Message);
            }
        }
    }
}
