/*
 * Opens each saved-chat window at most once by tagging it. The list window gets a fixed tag, and
 * each detail window gets a tag built from its saved chat id; both tags share a prefix. The Show
 * methods look for an open window with the tag in Application.Current.Windows. If there is none
 * they create and show one; otherwise they restore it from minimized. In both cases they then
 * activate and focus it. The shared prefix is what lets AllCloseSaveChatWindow close the whole
 * set.
 */
using GroupOffice.Util;
using System;
using System.Windows;

namespace GroupOffice.SaveChat.Worker
{
    /// <summary>
    /// 저장된 대화 목록 창(하나)과 상세 창(저장된 대화마다 하나)을 연다
    /// </summary>
    class SaveChatWindowManager
    {
        private const string WINDOW_TAG = "SCW-";
        private const string LIST_WINDOW_TAG = WINDOW_TAG + "LIST";

        private static SaveChatWindowManager mInstance;

        public static SaveChatWindowManager GetInstance()
        {
            if (mInstance == null)
            {
                mInstance = new SaveChatWindowManager();
            }
            return mInstance;
        }

        /// <param name="refresh">이미 열려 있으면 목록을 다시 읽는다 (대화 저장 후)</param>
        public void ShowSaveChatListWindow(bool refresh, Window parent)
        {
            // The as-cast gives null both when no window has the tag and when the tagged window is
            // another type, and either case opens a new list window.
            SaveChatListWindow listWindow = GetSaveChatWindow(LIST_WINDOW_TAG) as SaveChatListWindow;
            if (listWindow == null)
            {
                listWindow = new SaveChatListWindow(parent);
                listWindow.Tag = LIST_WINDOW_TAG;
                listWindow.Show();
            }
            else
            {
                // Only an already open list is reloaded; a newly created window is not asked to
                // refresh.
                if (refresh)
                {
                    listWindow.RefreshList();
                }
                listWindow.WindowState = WindowState.Normal;
            }
            listWindow.Activate();
            listWindow.Focus();
        }

        public void ShowSaveChatDetailWindow(string id)
        {
            // With id "42" the tag is "SCW-42", so reopening the same saved chat brings its
            // existing window forward instead of opening a second one.
            Window detailWindow = GetSaveChatWindow(WINDOW_TAG + id);
            if (detailWindow == null)
            {
                detailWindow = new SaveChatDetailWindow(id);
                detailWindow.Tag = WINDOW_TAG + id;
                detailWindow.Show();
            }
            else
            {
                detailWindow.WindowState = WindowState.Normal;
            }
            detailWindow.Activate();
            detailWindow.Focus();
        }

        private static Window GetSaveChatWindow(string tag)
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window.Tag != null && window.Tag.ToString().Equals(tag))
                {
                    return window;
                }
            }
            return null;
        }

        public static void AllCloseSaveChatWindow()
        {
            // Any exception is logged and ends the loop, so windows after the failing one stay
            // open.
            try
            {
                foreach (Window window in Application.Current.Windows)
                {
                    if (window.Tag != null && window.Tag.ToString().StartsWith(WINDOW_TAG))
                    {
                        window.Close();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.writeError("AllCloseSaveChatWindow Exception " + e.Message);
            }
        }
    }
}
