/*
 * Opens note pages in either the WPF or the WinForms Chromium window, reading the configuration on
 * every call to choose. callNoteUrl routes a URL to the list, write or read window.
 * callRecvNoteMail opens a received note and marks its not-yet-loaded WPF window as received.
 * AllCloseNoteMailWindow closes windows of both kinds.
 */
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.NoteMail.Chromium;
using GroupOffice.NoteMail.ChromiumWPF;

namespace GroupOffice.NoteMail
{
    /// <summary>
    /// 쪽지 창 열기 : 설정(NoteMailWPFChromiumUse)에 따라 WPF 또는 WinForm 크로미움 창으로 쪽지 url 을 연다.
    /// </summary>
    public class NoteWindowCallManager
    {
        /// <summary>
        /// Matched case-insensitively anywhere in the URL.
        /// </summary>
        private const string NOTE_WRITE = "write";

        private static NoteWindowCallManager instance = null;

        public static NoteWindowCallManager GetInstance()
        {
            if (instance == null)
            {
                instance = new NoteWindowCallManager();
            }
            return instance;
        }

        private INoteMailCaller GetCaller()
        {
            // Read on each call, so a settings change affects the next window opened.
            if (ApplicationConfigData.GetConfig().GetNoteMailWPFChromiumUse())
            {
                return new NoteMailCRWPFCaller();
            }
            return new NoteMailCRWinformCaller();
        }

        // 쪽지함(APP_NOTEMAIL)은 목록, 쓰기 url 은 쓰기, 그 밖에는 읽기 창
        public void callNoteUrl(string url)
        {
            INoteMailCaller caller = GetCaller();
            // The note box URL must match exactly and is tested before the write check, so it
            // opens the list even if it contains "write".
            if (url.Equals(UrlManager.APP_NOTEMAIL))
            {
                caller.ShowNoteList(url);
            }
            else if (url.ToLower().Contains(NOTE_WRITE))
            {
                // E.g. a URL containing "Write" anywhere, in any case, opens the write window; all
                // other URLs open the read window.
                caller.ShowNoteWrite(url);
            }
            else
            {
                caller.ShowNoteRead(url);
            }
        }

        public void callPreview(string url)
        {
            GetCaller().ShowNotePreview(url);
        }

        public void callRecvNoteMail(string linkUrl)
        {
            GetCaller().ShowNoteRead(linkUrl);

            // the read window just opened for a received note is placed (auto open) or flashed as received
            foreach (System.Windows.Window window in System.Windows.Application.Current.Windows)
            {
                NoteMailWindow noteWindow = window as NoteMailWindow;
                // Marks only windows not yet loaded whose request URL equals linkUrl, so already
                // shown windows for the same note are left alone.
                if (noteWindow != null && !noteWindow.IsLoaded && noteWindow.GetReqeustURL().Equals(linkUrl))
                {
                    noteWindow.SetRecvMail(true);
                }
            }
        }

        public void AllCloseNoteMailWindow()
        {
            // Both kinds are closed regardless of the current setting.
            new NoteMailCRWPFCaller().AllCloseNoteMailWindow();
            new NoteMailCRWinformCaller().AllCloseNoteMailWindow();
        }
    }
}
