/*
 * Opens note-mail screens as NoteMailChromWindow forms, giving each window type its own fixed
 * size. List, preview and read windows are reused. ExistCheckNoteWindow looks the url up in the
 * shared NoteProcessManager and only creates and registers a window when none is found, so a
 * second request for the same url restores and activates the existing window. Write windows are
 * always new and are registered separately. AllCloseNoteMailWindow posts a close signal to the
 * registered windows.
 */
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.NoteMail.Define;
using GroupOffice.Util;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GroupOffice.NoteMail.Chromium
{
    class NoteMailCRWinformCaller : INoteMailCaller
    {
        /// <summary>
        /// Pixel sizes given to newly created windows of each type; a reused window keeps its
        /// current size.
        /// </summary>
        const int READ_WIN_WIDTH = 420;
        const int READ_WIN_HEIGHT = 465;

        const int LIST_WIN_WIDTH = 740;
        const int LIST_WIN_HEIGHT = 590;

        const int PREVIEW_WIN_WIDTH = 710;
        const int PREVIEW_WIN_HEIGHT = 550;

        const int WRITE_WIN_WIDTH = 745;
        const int WRITE_WIN_HEIGHT = 635;

        /// <summary>
        /// Returns true when it created a new window and false when it found a registered one; in
        /// both cases the window comes back through the ref parameter. Every "#" is stripped from
        /// the url before lookup, registration and loading, so "/note#/list" and "/note/list" share
        /// one window. The lookup key is the relative url, while the window loads that url prefixed
        /// with the default server URL.
        /// </summary>
        bool ExistCheckNoteWindow(string url, ref NoteMailChromWindow window, int width, int height, NoteWindowType type)
        {
            url = url.Replace("#", "");
            window = ApplicationCommonData.data.NoteProcessManager.getRecycleWindow(url);
            if (window == null)
            {
                window = new NoteMailChromWindow(UrlManager.getDefaultServerURL() + url, type);
                window.Width = width;
                window.Height = height;
                ApplicationCommonData.data.NoteProcessManager.setWindow(url, window);
                return true;
            }
            return false;
        }

        public void ShowNoteList(string url)
        {
            NoteMailChromWindow window = null;
            if (ExistCheckNoteWindow(url, ref window, LIST_WIN_WIDTH, LIST_WIN_HEIGHT, NoteWindowType.LIST))
            {
                // A manual start position lets WinFormPositionControl place the new list window
                // beside its parent instead of at the system default position.
                window.StartPosition = FormStartPosition.Manual;
                WinFormPositionControl position = new WinFormPositionControl();
                position.SetParentWindowSidePosition(window);
                window.Show();
            }
            else
            {
                // An existing window may be minimised, so it is restored to Normal before it is
                // activated.
                window.WindowState = FormWindowState.Normal;
                window.Activate();
            }

        }

        public void ShowNotePreview(string url)
        {
            NoteMailChromWindow window = null;
            if (ExistCheckNoteWindow(url, ref window, PREVIEW_WIN_WIDTH, PREVIEW_WIN_HEIGHT, NoteWindowType.PREVIEW))
            {
                window.Show();
            }
            else
            {
                window.WindowState = FormWindowState.Normal;
                window.Activate();
            }
        }

        public void ShowNoteWrite(string url)
        {
            NoteMailChromWindow window = new NoteMailChromWindow(UrlManager.getDefaultServerURL() + url, NoteWindowType.WRITE);
            window.Width = WRITE_WIN_WIDTH;
            window.Height = WRITE_WIN_HEIGHT;
            window.Show();
            ApplicationCommonData.data.NoteProcessManager.setWriteWindow(window);
        }

        public void ShowNoteWrite(string url, string email, string name)
        {
            // WRITE_DIRECT windows receive their recipient through AddToMailUser before Show, so
            // the address is already in place when the window first appears.
            NoteMailChromWindow window = new NoteMailChromWindow(UrlManager.getDefaultServerURL() + url, NoteWindowType.WRITE_DIRECT);
            window.Width = WRITE_WIN_WIDTH;
            window.Height = WRITE_WIN_HEIGHT;
            window.AddToMailUser(email, name);
            window.Show();
            ApplicationCommonData.data.NoteProcessManager.setWriteWindow(window);
        }

        public void ShowNoteWrite(string url, List<ToMailUser> users)
        {
            NoteMailChromWindow window = new NoteMailChromWindow(UrlManager.getDefaultServerURL() + url, NoteWindowType.WRITE_DIRECT);
            window.Width = WRITE_WIN_WIDTH;
            window.Height = WRITE_WIN_HEIGHT;
            window.AddToMailUsers(users);
            window.Show();
            ApplicationCommonData.data.NoteProcessManager.setWriteWindow(window);
        }

        public void ShowNoteRead(string url)
        {
            NoteMailChromWindow window = null;
            if (ExistCheckNoteWindow(url, ref window, READ_WIN_WIDTH, READ_WIN_HEIGHT, NoteWindowType.READ))
            {
                window.Show();
            }
            else
            {
                window.WindowState = FormWindowState.Normal;
                window.Activate();
            }
        }

        public void AllCloseNoteMailWindow()
        {
            try
            {
                foreach (NoteMailChromWindow window in ApplicationCommonData.data.NoteProcessManager.GetAllWindows())
                {
                    // BeginInvoke queues each close on that window's own UI thread instead of
                    // running it on the calling thread. An exception anywhere in these loops stops
                    // the remaining closes and is only logged.
                    window.BeginInvoke(new EventHandler((s, e) => { window.CloseSignalEvent(null); }));
                }
                foreach (NoteMailChromWindow window in ApplicationCommonData.data.NoteProcessManager.GetAllWriteWindows())
                {
                    window.BeginInvoke(new EventHandler((s, e) => { window.CloseSignalEvent(null); }));
                }
                // The main note-mail window is looked up separately under the APP_NOTEMAIL key and
                // is skipped when absent.
                NoteMailChromWindow noteWindow = ApplicationCommonData.data.NoteProcessManager.getWindow(UrlManager.APP_NOTEMAIL);
                if (noteWindow != null)
                    noteWindow.BeginInvoke(new EventHandler((s, e) => { noteWindow.CloseSignalEvent(null); }));
            }
            catch (Exception ex)
            {
                Logger.writeError(new string[] { "AllCloseNoteMailWindow Exception " + ex.Message });
            }
        }
    }
}
