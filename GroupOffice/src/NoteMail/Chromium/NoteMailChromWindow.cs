/*
 * WinForms note window hosting a Chromium browser that talks to the note web page through console
 * messages. On load it checks the session, copies the app's server cookies into Chromium and only
 * then loads the requested URL. A message starting with "note:" from the server host carries a
 * JSON call. That call is dispatched on the UI thread to open other note windows, fill recipients,
 * set the title, report sending, start downloads or close after deletion. List windows also reload
 * on the shared refresh event. Closing unregisters the window and, unless a close signal caused
 * it, raises a note count notification.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Config;
using GroupOffice.Login.Worker;
using GroupOffice.Main;
using GroupOffice.NoteMail.ChromiumWPF;
using GroupOffice.NoteMail.Define;
using GroupOffice.NoteMail.TransObject;
using GroupOffice.Util;

namespace GroupOffice.NoteMail
{
    /// <summary>
    /// WinForm 크로미움 쪽지 창 (NoteMailCRWinformCaller) : NoteMailWindow 와 같은 "note:" 콘솔 메시지로 페이지와 주고받는다.
    /// </summary>
    public class NoteMailChromWindow : Form
    {
        public enum WindowType
        {
            MAIN,
            SUB
        }

        /// <summary>
        /// Full URL given at construction, loaded only after the session check passes.
        /// </summary>
        private string mRequestUrl;
        private NoteWindowType mNoteWindowType;
        /// <summary>
        /// Recipients queued by the caller and pushed to the page when it reports "complete".
        /// </summary>
        private List<ToMailUser> mToMailUsers = new List<ToMailUser>();
        private ChromiumWebBrowser mBrowser;
        /// <summary>
        /// True only when CloseSignalEvent closed the window; it stops OnFormClosed from raising
        /// the count notification.
        /// </summary>
        private bool mIsCloseSignal = false;

        public NoteMailChromWindow(string url, NoteWindowType type)
        {
            mRequestUrl = url;
            mNoteWindowType = type;

            Icon = Properties.Resources.icon32;
            // WRITE and WRITE_DIRECT share the write title, and LIST and PREVIEW each have their
            // own. Any other type gets the read title.
            Text = (type == NoteWindowType.WRITE || type == NoteWindowType.WRITE_DIRECT) ? Properties.Resources.LAB_NOTEMAIL_WRITE
                : (type == NoteWindowType.LIST) ? Properties.Resources.LAB_OPEN_NOTEMAIL
                : (type == NoteWindowType.PREVIEW) ? Properties.Resources.LAB_PREVIEW
                : Properties.Resources.LAB_NOTEMAIL_READ;

            // Starts blank so the real page is requested only after OnLoad has set the cookies.
            mBrowser = new ChromiumWebBrowser("about:blank");
            mBrowser.Dock = DockStyle.Fill;
            mBrowser.MenuHandler = new MenuHandler();
            mBrowser.ConsoleMessage += OnBrowserConsoleMessage;
            Controls.Add(mBrowser);

            // Only list windows follow refresh notifications, reloading their page on each one.
            if (type == NoteWindowType.LIST)
            {
                NoteMailEventHandler.Instance().Notify += NoteMailReflashEvent;
            }
        }

        private void NoteMailReflashEvent(object obj)
        {
            // BeginInvoke runs the script call on the form's thread, whichever thread raised the
            // event.
            BeginInvoke(new Action(() => mBrowser.ExecuteScriptAsync("reloadList()")));
        }

        public string GetReqeustURL()
        {
            // Removes the server prefix and every '#', so server URL plus path plus '#' becomes
            // just the path. The process manager and GetWindowType compare against this key.
            return mRequestUrl.Replace(UrlManager.getDefaultServerURL(), "").Replace("#", "");
        }

        public WindowType GetWindowType()
        {
            // Only the exact note box URL counts as MAIN; every other page is SUB.
            return GetReqeustURL().Equals(UrlManager.APP_NOTEMAIL) ? WindowType.MAIN : WindowType.SUB;
        }

        public void AddToMailUser(string email, string name)
        {
            ToMailUser user = new ToMailUser();
            user.email = email;
            user.name = name;
            mToMailUsers.Add(user);
        }

        public void AddToMailUsers(List<ToMailUser> users)
        {
            mToMailUsers.AddRange(users);
        }

        // 잠금, 로그아웃, 오래된 창 정리 : 쪽지 개수를 다시 묻지 않고 닫는다.
        public void CloseSignalEvent(object obj)
        {
            // Set before Close so that OnFormClosed sees it.
            mIsCloseSignal = true;
            Close();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The session check reports through a callback, and its result is moved to the form's
            // thread before the browser is touched or a message is shown.
            SessionCheckerTask.GetInstance().SessionCheckerCommand(obj =>
            {
                BeginInvoke(new Action(() =>
                {
                    if (obj.code.Equals(GOExCode.SUCCESS))
                    {
                        // Cookies go in first so that the first page request already carries the
                        // session.
                        SetSessionCookie();
                        mBrowser.Load(mRequestUrl);
                    }
                    else
                    {
                        // On failure the server message is shown and the window closes without
                        // loading anything.
                        GOMsgBox.Show(obj.message, null);
                        Close();
                    }
                }));
            });
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Unsubscribing is harmless for non-list windows that never subscribed.
            NoteMailEventHandler.Instance().Notify -= NoteMailReflashEvent;
            // Write windows are tracked separately from the URL-keyed windows.
            if (mNoteWindowType == NoteWindowType.WRITE || mNoteWindowType == NoteWindowType.WRITE_DIRECT)
            {
                ApplicationCommonData.data.NoteProcessManager.removeWriteWindow(this);
            }
            else if (ApplicationCommonData.data.NoteProcessManager.getWindow(GetReqeustURL()) == this)
            {
                ApplicationCommonData.data.NoteProcessManager.removeWindow(GetReqeustURL());
            }

            if (!mIsCloseSignal)
            {
                TaskBarNotiEventHandler.Instance().NotyNotiEvent(new NoteMailCountTO());
            }
            base.OnFormClosed(e);
        }

        private void SetSessionCookie()
        {
            // Only cookies that the shared container holds for the default server URL are copied.
            Uri serverUri = new Uri(UrlManager.getDefaultServerURL());
            foreach (System.Net.Cookie cookie in ApplicationCommonData.data.CookieContainer.GetCookies(serverUri))
            {
                // Path is forced to "/" and expiry to two hours from now, whatever the source
                // cookie had.
                CefSharp.Cookie cefCookie = new CefSharp.Cookie
                {
                    Creation = cookie.TimeStamp,
                    Path = "/",
                    Domain = cookie.Domain,
                    Name = cookie.Name,
                    Value = cookie.Value,
                    Expires = DateTime.Now.AddHours(2)
                };
                // Wait blocks until each cookie is stored, so all of them are in place before
                // mBrowser.Load runs.
                Cef.GetGlobalCookieManager().SetCookieAsync(mRequestUrl, cefCookie).Wait();
            }
        }

        private void OnBrowserConsoleMessage(object sender, ConsoleMessageEventArgs args)
        {
            Uri sourceUri, serverUri;
            // Ignores a message without the "note:" prefix or whose source host differs,
            // case-insensitively, from the server host. A source or server URL that cannot be
            // parsed also ends here.
            if (!args.Message.StartsWith("note:")
                || !Uri.TryCreate(args.Source, UriKind.Absolute, out sourceUri)
                || !Uri.TryCreate(UrlManager.getDefaultServerURL(), UriKind.Absolute, out serverUri)
                || !string.Equals(sourceUri.Host, serverUri.Host, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            // Replace removes every "note:" occurrence, not only the prefix, before the JSON is
            // parsed.
            JavaScriptInterfaceTO to = BaseTransObject.DeserializeJson<JavaScriptInterfaceTO>(args.Message.Replace("note:", ""));

            // The work is queued to the UI thread, and any exception there is logged with the raw
            // message instead of propagating.
            BeginInvoke(new Action(() =>
            {
                try
                {
                    if (to.function.Equals("setUrl"))
                    {
                        // setUrl opens another note window for param1 through the call manager,
                        // which picks the list, write or read window.
                        NoteWindowCallManager.GetInstance().callNoteUrl(to.param1);
                    }
                    else if (to.function.Equals("complete"))
                    {
                        // On complete, each queued recipient is passed to the page function
                        // setEmail(name, email).
                        foreach (ToMailUser user in mToMailUsers)
                        {
                            mBrowser.ExecuteScriptAsync("setEmail", user.name, user.email);
                        }
                    }
                    else if (to.function.Equals("loadComplete"))
                    {
                        Text = to.param1;
                    }
                    else if (to.function.Equals("sendComplete"))
                    {
                        // param1 equal to "true" in any case means success, and anything else
                        // shows the failure alert; the window closes either way.
                        GOMsgBox.Show(to.param1.ToLower().Equals("true") ? Properties.Resources.MSG_NOTEMAIL_SEND_COMPLETE : Properties.Resources.ALERT_NOTEMAIL_SENDFAIL, null);
                        Close();
                    }
                    else if (to.function.Equals("download"))
                    {
                        // download opens a modal window that uses param2 as the file name, while
                        // downloadAll opens a modeless one with a fixed zip name.
                        new DownloaderWindow(null, to.param1, to.param2).ShowDialog();
                    }
                    else if (to.function.Equals("downloadAll"))
                    {
                        new DownloaderWindow(null, to.param1, "attachAll.zip").Show();
                    }
                    else if (to.function.Equals("preview"))
                    {
                        NoteWindowCallManager.GetInstance().callPreview(to.param1);
                    }
                    else if (to.function.Equals("deleteComplete"))
                    {
                        // Open list windows are told to reload before this window closes.
                        NoteMailEventHandler.Instance().NoteMailReflash(null);
                        Close();
                    }
                }
                catch (Exception e)
                {
                    Logger.writeError("NoteMailChromWindow/OnBrowserConsoleMessage JavaScript interface Error message=" + e.Message + ", content=" + args.Message);
                }
            }));
        }
    }
}
