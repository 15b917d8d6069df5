/*
 * Opens note-mail screens as WPF NoteMailWindow instances through
 * BaseWindow.ShowActiveSingleWindow. Each method builds a NoteWindowArg whose url is the default
 * server URL followed by the relative url. It passes a key made of the window type name plus that
 * full url, so the same url opened as READ and as PREVIEW gets two different keys.
 */
using GroupOffice.Common;
using GroupOffice.Common.BaseWindow;
using GroupOffice.Common.Server;
using GroupOffice.NoteMail.Define;
using System.Collections.Generic;

namespace GroupOffice.NoteMail.ChromiumWPF
{
    class NoteMailCRWPFCaller : INoteMailCaller
    {
        public void ShowNoteList(string url)
        {
            NoteWindowArg arg = new NoteWindowArg(UrlManager.getDefaultServerURL() + url, NoteWindowType.LIST);

            BaseWindow.ShowActiveSingleWindow(typeof(NoteMailWindow), arg.winType.ToString() + arg.url, arg);
        }

        public void ShowNotePreview(string url)
        {
            NoteWindowArg arg = new NoteWindowArg(UrlManager.getDefaultServerURL() + url, NoteWindowType.PREVIEW);

            BaseWindow.ShowActiveSingleWindow(typeof(NoteMailWindow), arg.winType.ToString() + arg.url, arg);
        }

        public void ShowNoteWrite(string url)
        {
            NoteWindowArg arg = new NoteWindowArg(UrlManager.getDefaultServerURL() + url, NoteWindowType.WRITE);

            BaseWindow.ShowActiveSingleWindow(typeof(NoteMailWindow), arg.winType.ToString() + arg.url, arg);
        }

        public void ShowNoteWrite(string url, string email, string name)
        {
            // The single recipient is wrapped in a one-item list, so both WRITE_DIRECT overloads
            // pass recipients the same way through toMailUsers.
            NoteWindowArg arg = new NoteWindowArg(UrlManager.getDefaultServerURL() + url, NoteWindowType.WRITE_DIRECT);
            List<ToMailUser> users = new List<ToMailUser>();
            ToMailUser user = new ToMailUser();
            user.email = email;
            user.name = name;
            users.Add(user);
            arg.toMailUsers = users;

            BaseWindow.ShowActiveSingleWindow(typeof(NoteMailWindow), arg.winType.ToString() + arg.url, arg);
        }

        public void ShowNoteWrite(string url, List<ToMailUser> users)
        {
            NoteWindowArg arg = new NoteWindowArg(UrlManager.getDefaultServerURL() + url, NoteWindowType.WRITE_DIRECT);

            arg.toMailUsers = users;
            BaseWindow.ShowActiveSingleWindow(typeof(NoteMailWindow), arg.winType.ToString() + arg.url, arg);
        }

        public void ShowNoteRead(string url)
        {
            NoteWindowArg arg = new NoteWindowArg(UrlManager.getDefaultServerURL() + url, NoteWindowType.READ);

            BaseWindow.ShowActiveSingleWindow(typeof(NoteMailWindow), arg.winType.ToString() + arg.url, arg);
        }

        public void AllCloseNoteMailWindow()
        {
            // Only windows of type NoteMailWindow are closed; the application's other windows stay
            // open.
            foreach (System.Windows.Window window in System.Windows.Application.Current.Windows)
            {
                if (window is NoteMailWindow)
                {
                    // Tag is set to "LOGOUT" before Close, so any code that reads the tag while
                    // the window closes can tell why it is closing.
                    window.Tag = "LOGOUT";
                    window.Close();
                }
            }
        }
    }
}
