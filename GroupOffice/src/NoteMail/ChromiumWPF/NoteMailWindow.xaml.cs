/*
 * Hosts a CefSharp Chromium browser that shows a server note-mail page in one of several modes
 * (write, direct write, list, read, preview), and sizes and titles the window by that mode. Setup
 * runs through OnBaseWindowParams, which records the mode, URL and recipients and then checks the
 * session; on success the app's session cookies are copied into Chromium's global cookie store
 * before the browser navigates. The page talks back by writing console messages prefixed "note:"
 * that carry a JSON command, and OnBrowserConsoleMessage dispatches each one to a js* handler that
 * does its UI work through the Dispatcher. Static fields shared by all instances count open
 * windows and remember the last position, so each new window can be cascaded from the previous
 * one.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using CefSharp;
using CefSharp.Wpf;
using GroupOffice.Common;
using GroupOffice.Common.BaseWindow;
using GroupOffice.Common.Server;
using GroupOffice.Config;
using GroupOffice.Login.Worker;
using GroupOffice.Login.TransObject;
using GroupOffice.Main;
using GroupOffice.NoteMail.Chromium;
using GroupOffice.NoteMail.Define;
using GroupOffice.NoteMail.TransObject;
using GroupOffice.Organization.Model;
using GroupOffice.Properties;
using GroupOffice.Util;
using System.Windows.Threading;

namespace GroupOffice.NoteMail.ChromiumWPF
{
    public partial class NoteMailWindow : BaseWindow
    {
        /***************** 변수부분 *******************/
        #region variable
        public const string STATIC_MAIN_NOTE = "NOTEMAIL";

        /// <summary>
        /// Fixed pixel sizes per window mode, applied by initializeView each time the base window
        /// restores its size.
        /// </summary>
        private const int READ_WIN_WIDTH = 420, READ_WIN_HEIGHT = 465;
        private const int LIST_WIN_WIDTH = 740, LIST_WIN_HEIGHT = 590;
        private const int PREVIEW_WIN_WIDTH = 710, PREVIEW_WIN_HEIGHT = 550;
        private const int WRITE_WIN_WIDTH = 745, WRITE_WIN_HEIGHT = 635;

        /// <summary>
        /// Recipient address set by SetEmail; writePageLoadComplete pushes it into the page only
        /// when it is non-empty, together with name.
        /// </summary>
        private string email;
        private string name; //쪽지 쓸때 보낼 사람
        /// <summary>
        /// Also serves as the cookie URL in SetSessionCookie and as the key passed to
        /// NoteMailReqeustManager.CompleteTask.
        /// </summary>
        private string requestUrl;//이화면을 띄우려는 요청된 자원
        /// <summary>
        /// When true, the window is excluded from optainWindowCount and is positioned by
        /// SetAllWindowSidePosition or flashed instead of cascaded; it must be set through
        /// SetRecvMail before Loaded so that the increment and the decrement in OnClosed are both
        /// skipped.
        /// </summary>
        private Boolean isRecvMail = false;
        private NoteWindowType windowType;
        /// <summary>
        /// Recipients taken from NoteWindowArg; only WRITE_DIRECT mode uses them, pushing each into
        /// the page once the page reports "complete".
        /// </summary>
        private List<ToMailUser> toMailUsers;
        private string windowTitle;
        /// <summary>
        /// Captured in SetOnTitleLeft; setTitle and LoadUrl write title text into it, so it is null
        /// until the base window has called SetOnTitleLeft.
        /// </summary>
        private ContentPresenter leftPresenter;

        /// <summary>
        /// Shared by every instance: the number of open windows not opened for received mail, and
        /// the last window position that SetLastWindowArrayPosition offsets from.
        /// </summary>
        private static int optainWindowCount = 0;
        private static double preWindowLeft = 0, preWindowTop = 0;
        #endregion

        /***************** 초기화 부분 *******************/
        #region initialization
        public NoteMailWindow()
        {
            InitializeComponent();

            //Menu
            _webBrowser.MenuHandler = new MenuHandler();

            // CefSharp raises these load events and ConsoleMessage on its own threads rather than
            // on the WPF UI thread, so any handler that touches controls has to go through the
            // Dispatcher.
            _webBrowser.FrameLoadStart += OnFrameLoadedStart;
            _webBrowser.FrameLoadEnd += OnFrameloadedEnd;

            //javascript interface
            _webBrowser.ConsoleMessage += OnBrowserConsoleMessage;
        }

        private void OnFrameLoadedStart(object sender, FrameLoadStartEventArgs args)
        {
            Console.WriteLine("OnFrameLoadedStart args.Url=" + args.Url);
        }

        private void OnFrameloadedEnd(object sender, FrameLoadEndEventArgs args)
        {
            Console.WriteLine("OnFrameLoadedEnd Url=" + args.Url + ", HttpStatusCode=" + args.HttpStatusCode);

            // Runs for every frame that finishes, subframes included, and hides the loading
            // overlay. For LIST windows, removing the handler before adding it keeps exactly one
            // NoteMailReflashEvent subscription even though this fires on every frame and every
            // reload.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
               delegate
               {
                   _LoadingGrid.Visibility = Visibility.Collapsed;

                   if (windowType == NoteWindowType.LIST)
                   {
                       NoteMailEventHandler.Instance().Notify -= NoteMailReflashEvent;
                       NoteMailEventHandler.Instance().Notify += NoteMailReflashEvent;
                   }
               }));
        }

        /// <summary>
        /// Page-to-host bridge: the page logs a string such as
        /// note:{"function":"download","param1":...,"param2":...}, and the JSON after the prefix is
        /// deserialized into JavaScriptInterfaceTO, whose function field selects the handler.
        /// Messages without the prefix or from another host are only logged, and unknown function
        /// names are ignored.
        /// </summary>
        private void OnBrowserConsoleMessage(object sender, ConsoleMessageEventArgs args)
        {
            Logger.writeDebug(string.Format("BrowserConsoleMessage Line: {0}, Source: {1}, Message: {2}", args.Line, args.Source, args.Message));
            if (args.Message.StartsWith("note:") && IsServerSource(args.Source))
            {
                // Deserialization happens before the try block, so only exceptions thrown by the
                // dispatched handlers are caught and logged below.
                JavaScriptInterfaceTO to = BaseTransObject.DeserializeJson<JavaScriptInterfaceTO>(args.Message.Replace("note:", ""));

                try
                {
                    if (to.function.Equals("setUrl"))
                    {
                        jsSetUrl(to.param1);
                    }
                    else if (to.function.Equals("complete"))
                    {
                        jsComplete(to.param1);
                    }
                    else if (to.function.Equals("loadComplete"))
                    {
                        jsLoadComplete(to.param1);
                    }
                    else if (to.function.Equals("sendComplete"))
                    {
                        jsSendComplete(to.param1, to.param2);
                    }
                    else if (to.function.Equals("download"))
                    {
                        jsDownload(to.param1, to.param2);
                    }
                    else if (to.function.Equals("downloadAll"))
                    {
                        jsDownloadAll(to.param1);
                    }
                    else if (to.function.Equals("preview"))
                    {
                        jsPreview(to.param1);
                    }
                    else if (to.function.Equals("deleteComplete"))
                    {
                        jsDeleteComplete(to.param1);
                    }
                }
                catch (Exception e)
                {
                    Logger.writeError("NoteMailChromWindow/OnBrowserConsoleMessage JavaScript interface Error message=" + e.Message + ", content=" + args.Message + ", jsito=" + to);
                }
            }
        }

        /// <summary>
        /// Compares only the host parts, case-insensitively, so a source on the server's host is
        /// accepted whatever its scheme, port or path; if either the source or the configured
        /// server URL cannot be parsed as an absolute URI, the result is false.
        /// </summary>
        private static bool IsServerSource(string source)
        {
            Uri sourceUri, serverUri;
            if (!Uri.TryCreate(source, UriKind.Absolute, out sourceUri)
                || !Uri.TryCreate(UrlManager.getDefaultServerURL(), UriKind.Absolute, out serverUri))
            {
                return false;
            }
            return string.Equals(sourceUri.Host, serverUri.Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Passes the URL to NoteWindowCallManager on the UI thread; what gets opened for it is
        /// decided there.
        /// </summary>
        private void jsSetUrl(string url)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                NoteWindowCallManager.GetInstance().callNoteUrl(url);
            }));
        }

        /// <summary>
        /// Only WRITE_DIRECT windows act on this: each preset recipient is added to the page
        /// through SetEmailToWeb, and a recipient with an empty name or email shows a message box
        /// instead.
        /// </summary>
        private void jsComplete(string result)
        {
            Logger.writeDebug("NoteMailChromWindow/jsComplete " + result);

            if (windowType == NoteWindowType.WRITE_DIRECT)
            {
                foreach (ToMailUser toMailUser in toMailUsers)
                {
                    SetEmailToWeb(toMailUser.email, toMailUser.name);
                }
            }
        }

        /// <summary>
        /// The page reports its title after loading; setTitle combines it with the mode label on
        /// the UI thread.
        /// </summary>
        private void jsLoadComplete(string title)
        {
            Logger.writeDebug("NoteMailChromWindow/jsLoadComplete title=" + title);

            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                setTitle(title);
            }));
        }

        /// <summary>
        /// result is compared case-insensitively with "true"; anything else, including "false" or
        /// any other text, shows the failure message. Both outcomes close the window after the
        /// message box.
        /// </summary>
        private void jsSendComplete(string result, string errorMessage)
        {
            Logger.writeDebug("NoteMailChromWindow/jsSendComplete result=" + result + ", errorMessage=" + errorMessage);

            if (result.ToLower().Equals("false"))
            {
                Logger.writeError("NoteMailChromWindow/jsSendComplete errorMessage -s " + errorMessage);
            }
            //jsSendComplete 에서 받은 result 값이 false 이면 Wep View 쪽에서 에러로 인해 발송되지 않은 경우
            //jsSendComplete 에서 받은 result 값이 true 이면 Wep View 쪽에서 에러없이 발송 성공 경우

            if (result.ToLower().Equals("true"))
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                    delegate
                    {
                        GOMsgBox.Show(Properties.Resources.MSG_NOTEMAIL_SEND_COMPLETE, this);
                        Close();
                    }));
            }
            else
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                    delegate
                    {
                        GOMsgBox.Show(Properties.Resources.ALERT_NOTEMAIL_SENDFAIL, this);
                        Close();
                    }));
            }
        }

        /// <summary>
        /// ShowDialog makes the download modal, and because Dispatcher.Invoke is synchronous, the
        /// CEF thread that raised the console message waits until the dialog closes.
        /// </summary>
        private void jsDownload(string url, string fileName)
        {
            Logger.writeDebug("NoteMailChromWindow/jsSendComplete url=" + url + ", filename=" + fileName);

            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                DownloaderWindow downloader = new DownloaderWindow(null, url, fileName);
                downloader.ShowDialog();
            }));
        }

        /// <summary>
        /// Shows the downloader modelessly with the fixed file name "attachAll.zip", so Invoke
        /// returns as soon as the window is shown.
        /// </summary>
        private void jsDownloadAll(string url)
        {
            Logger.writeDebug("NoteMailChromWindow/jsSendComplete url=" + url);

            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                DownloaderWindow downloader = new DownloaderWindow(null, url, "attachAll.zip");
                downloader.Show();
            }));
        }

        /// <summary>
        /// The preview window itself is created by NoteWindowCallManager on the UI thread.
        /// </summary>
        private void jsPreview(string url)
        {
            Logger.writeDebug("NoteMailChromWindow/jsPreview url=" + url);

            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                NoteWindowCallManager.GetInstance().callPreview(url);
            }));
        }

        /// <summary>
        /// Notifies every NoteMailReflash subscriber, such as open LIST windows that reload their
        /// list, before this window closes.
        /// </summary>
        private void jsDeleteComplete(string result)
        {
            Logger.writeDebug("NoteMailChromWindow/jsDeleteComplete result=" + result);

            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                NoteMailEventHandler.Instance().NoteMailReflash(null);

                Close();
            }));
        }

        /// <summary>
        /// Calls the page's setEmail(name, email) function; note the argument order, name first.
        /// </summary>
        private void SetEmailToWeb(string email, string name)
        {
            if (email != null && !email.Equals("") && name != null && !name.Equals(""))
            {
                _webBrowser.ExecuteScriptAsync("setEmail", name, email);
            }
            else
            {
                GOMsgBox.Show(Properties.Resources.MSG_NOTE_NOTEMAIL, this);
            }
        }

        /// <summary>
        /// Exceptions from the script call are logged and swallowed, so a refresh notification
        /// reaching a window whose browser cannot run script does not propagate to the notifier.
        /// </summary>
        private void reloadList()
        {
            try
            {
                _webBrowser.ExecuteScriptAsync("reloadList()");
            }
            catch (InvalidOperationException e)
            {
                Logger.writeError("reloadList InvalidOperationException " + e.Message);
            }
            catch (Exception e)
            {
                Logger.writeError("reloadList Exception " + e.Message);
            }

        }

        /// <summary>
        /// Same page call as SetEmailToWeb but without the empty-value check; failures are only
        /// logged.
        /// </summary>
        private void setEmailToWebBrowser(string name, String email)
        {
            try
            {
                _webBrowser.ExecuteScriptAsync("setEmail", name, email);
            }
            catch (InvalidOperationException e)
            {
                Logger.writeError("setEmailToWebBrowser InvalidOperationException email=" + email + "  " + e.Message);
            }
            catch (Exception e)
            {
                Logger.writeError("setEmailToWebBrowser Exception email=" + email + "  " + e.Message);
            }

        }
        #endregion

        /***************** BaseWindow 오버라이딩 부분 *******************/
        #region BaseWindow overriding
        protected override void OnBaseWindowParams(object args)
        {
            // The identity is the mode name joined with the URL, so two windows of the same mode
            // for the same URL get the same identity value.
            SetWindowIdentityValue(GetType(), ((NoteWindowArg)args).winType.ToString() + ((NoteWindowArg)args).url);
            windowType = ((NoteWindowArg)args).winType;
            requestUrl = ((NoteWindowArg)args).url;
            toMailUsers = ((NoteWindowArg)args).toMailUsers;

            // Navigation does not happen here: checkSessionAlive runs asynchronously and navigates
            // from its callback only when the session check succeeds.
            checkSessionAlive();

            base.OnBaseWindowParams(args);
        }

        /// <summary>
        /// isRestore is ignored; the mode's fixed size is always applied, replacing any restored
        /// size.
        /// </summary>
        protected override void OnRestoreWindowSize(Boolean isRestore)
        {
            initializeView();
        }

        /// <summary>
        /// A mode not listed here keeps the current size, and windowTitle keeps whatever value it
        /// already had.
        /// </summary>
        private void initializeView()
        {
            if (windowType == NoteWindowType.WRITE || windowType == NoteWindowType.WRITE_DIRECT)
            {
                DragNDropLayer.Visibility = Visibility.Visible;

                windowTitle = Properties.Resources.LAB_NOTEMAIL_WRITE;
                this.Width = WRITE_WIN_WIDTH;
                this.Height = WRITE_WIN_HEIGHT;
            }
            else if (windowType == NoteWindowType.LIST)
            {
                windowTitle = Properties.Resources.LAB_OPEN_NOTEMAIL;
                this.Width = LIST_WIN_WIDTH;
                this.Height = LIST_WIN_HEIGHT;
            }
            else if (windowType == NoteWindowType.READ)
            {
                windowTitle = Properties.Resources.LAB_NOTEMAIL_READ;
                this.Width = READ_WIN_WIDTH;
                this.Height = READ_WIN_HEIGHT;
            }
            else if (windowType == NoteWindowType.PREVIEW)
            {
                windowTitle = Properties.Resources.LAB_PREVIEW;
                this.Width = PREVIEW_WIN_WIDTH;
                this.Height = PREVIEW_WIN_HEIGHT;
            }

            setTitle(windowTitle);
        }

        /// <summary>
        /// Reuses an open window for another URL: the page is blanked first so the old content is
        /// not left showing, the title is reset to the read label, and the request is handed to
        /// NoteMailReqeustManager, whose callback re-checks the session and then navigates.
        /// </summary>
        public void LoadUrl(string url)
        {
            _webBrowser.Address = "about:blank"; //명시적인 Blank 변경이 없으므로 명시적으로 페이지변경
            SetTitleText(Properties.Resources.LAB_NOTEMAIL_READ, leftPresenter);

            this.requestUrl = url;
            NoteMailReqeustManager.GetInstance().RequestCommand(requestCall, url);
        }

        private void requestCall()
        {
            checkSessionAlive();
        }

        /// <summary>
        /// Removes the server base address wherever it occurs, so a full URL on the server becomes
        /// its path part and a URL without it is returned unchanged.
        /// </summary>
        public string GetReqeustURL()
        {
            return this.requestUrl.Replace(UrlManager.getDefaultServerURL(), "");
        }

        public void SetEmail(string email)
        {
            this.email = email;
        }

        public void SetName(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Incremented on Loaded and decremented on close; both steps are skipped for received-mail
        /// windows so that they do not affect cascading.
        /// </summary>
        private void addOptainWindowCount()
        {
            if(isRecvMail == false)
            {
                optainWindowCount++;
            }
        }

        private void removeOptainWindowCount()
        {
            if (isRecvMail == false)
            {
                optainWindowCount--;
            }
        }

        /// <summary>
        /// The order matters: cookies are copied into Chromium before navigation so the page
        /// request carries the app's session. If the check fails, the server's message is shown and
        /// the window closes.
        /// </summary>
        private void checkSessionAlive()
        {
            SessionCheckerTask task = SessionCheckerTask.GetInstance();
            task.SessionCheckerCommand(obj =>
            {
                if (obj.code.Equals(GOExCode.SUCCESS))
                {

                    SetSessionCookie();

                    loadUrl(this.requestUrl);

                }
                else
                {
                    GOMsgBox.Show(obj.message, this);
                    Close();
                }
            });
        }

        public void SetRecvMail(Boolean flag)
        {
            this.isRecvMail = flag;
        }

        /// <summary>
        /// A Tag of "LOGOUT" marks a close caused by logout; any other Tag, including null, counts
        /// as a normal close.
        /// </summary>
        private Boolean isLogoutByClose(object obj)
        {
            if (obj != null && obj.Equals("LOGOUT"))
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// Unsubscribing stops a closed window from receiving list refreshes. The counter is
        /// decremented on both paths, but only a normal close sends an empty NoteMailCountTO to the
        /// taskbar notification handler.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            NoteMailEventHandler.Instance().Notify -= NoteMailReflashEvent;
            if (!isLogoutByClose(this.Tag))
            {
                removeOptainWindowCount();

                Logger.writeDebug("NoteMailWindow OnClosed");

                TaskBarNotiEventHandler.Instance().NotyNotiEvent(new NoteMailCountTO());
            }
            else
            {
                removeOptainWindowCount();

                Logger.writeDebug("NoteMailWindow OnClosed" + this.Tag);
            }
            base.OnClosed(e);
        }
        #endregion

        /// <summary>
        /// Copies every cookie the shared CookieContainer holds for the server URL into Chromium's
        /// global cookie manager, keeping name, value, domain and creation time but forcing path
        /// "/", HttpOnly and Secure off, and an expiry two hours from now.
        /// </summary>
        private void SetSessionCookie()
        {
            Uri strUrl = new Uri(UrlManager.getDefaultServerURL());

            System.Net.CookieCollection cookies = ApplicationCommonData.data.CookieContainer.GetCookies(strUrl);

            foreach (System.Net.Cookie cookie in cookies)
            {
                Logger.writeDebug("NoteMailWindow/SetSessionCookie/cookieValue =" + cookie);

                ICookieManager cookieManager = Cef.GetGlobalCookieManager();
                CefSharp.Cookie far_cookie =
                    new CefSharp.Cookie
                    {
                        Creation = cookie.TimeStamp,
                        HttpOnly = false,
                        Secure = false,
                        Path = "/",
                        Domain = cookie.Domain,
                        Name = cookie.Name,
                        Value = cookie.Value,
                        Expires = DateTime.Now.AddHours(2)

                    };


                Task<bool> retTask = cookieManager.SetCookieAsync(requestUrl, far_cookie);

                // this is necessary since the Chromium SetCookie is an asynchronous call
                retTask.Wait();

                Logger.writeDebug("SetSessionCookie/SetCookieAsync Result=" + retTask.Result);
            }
        }

        /***************** NoteMailEventHandler 부분 *******************/
        #region NoteMailEventHandler
        private void NoteMailReflashEvent(Object obj)
        {
            reLoadList();
        }
        #endregion

        /***************** 로딩부분 *******************/
        #region load
        private void loadUrl(string url)
        {
            if (!url.ToUpper().Contains("HTTP://") && !url.ToUpper().Contains("HTTPS://"))
            {
                url = "http://" + url;
            }
            Logger.writeDebug("NoteMailWindow url=" + url);

            try
            {
                // Setting Address starts the navigation; if it throws, a message is shown and the
                // window closes.
                _webBrowser.Address = url;

            }
            catch (Exception e)
            {
                Logger.writeError("NoteMailWindow/loadUrl/ Navigate Exception " + e.Message);
                GOMsgBox.Show("페이지가 정상적으로 로드 되지 않았습니다.\n다시 시도 해주세요.", this);
                Close();
            }
        }
        #endregion

        /***************** GUI 표현 부분 *******************/
        #region GUI
        protected override void SetOnTitleLeft(ContentPresenter presenter)
        {
            // The presenter is kept so that later setTitle and LoadUrl calls can update the title
            // bar text.
            this.leftPresenter = presenter;
            SetTitleText(windowTitle, presenter);

            base.SetOnTitleLeft(presenter);
        }

        /// <summary>
        /// The first counted window, or any window when no previous position has been recorded, is
        /// placed beside the parent; otherwise it is offset by 20 pixels in each direction, so a
        /// previous window at (100, 80) puts this one at (120, 100). Its own position is then
        /// recorded for the next window.
        /// </summary>
        protected void SetLastWindowArrayPosition()
        {
            if(preWindowLeft == 0 || optainWindowCount == 1)
            {
                SetParentWindowSidePosition();
            }
            else
            {
                SetWindowPosistion(preWindowLeft + 20, preWindowTop + 20);
            }
            preWindowLeft = this.Left;
            preWindowTop = this.Top;
        }
        #endregion

        /***************** Delegate 처리부분 *******************/
        #region Delegate

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The counter must be incremented before SetLastWindowArrayPosition reads it, since a
            // count of 1 selects the parent-side placement.
            initializeBaseWindow();

            addOptainWindowCount();

            if (isRecvMail)
            {
                // With the auto-open setting, received-mail windows are placed with
                // SetAllWindowSidePosition; without it they flash instead of being moved.
                if (ApplicationConfigData.GetConfig().GetNoteMailAutoOpenFlag())
                {
                    SetAllWindowSidePosition();
                }
                else
                {
                    Flash(true, 10);
                }
            }
            else
            {
                SetLastWindowArrayPosition();
            }
        }

        //드래그 앤 드롭 관련 부분
        private void BaseWindow_PreviewDragEnter(object sender, DragEventArgs e)
        {
            // Accepting every drag effect lets drops from the organization views reach
            // PreviewDrop.
            e.Effects = DragDropEffects.All;
            e.Handled = true;
        }

        /// <summary>
        /// Tries the drag formats in order: a single person item of one of the exact runtime types
        /// listed, then a department (department name and department email), then a list of
        /// persons. Each match is added as a recipient through setEmailToWebBrowser, and a
        /// single-item match returns early.
        /// </summary>
        private void BaseWindow_PreviewDrop(object sender, DragEventArgs e)
        {
            Object obj = null;

            obj = e.Data.GetData(typeof(OrgaPersonViewModel));
            if (obj != null)
            {
                if (obj.GetType() == typeof(OrgaPersonViewModel)
                    || obj.GetType() == typeof(OrgaFavViewModel)
                    || obj.GetType() == typeof(SearchOrgaPersonViewModel)
                    || obj.GetType() == typeof(OrgaSelfInfoViewModel))
                {
                    OrgaPersonViewModel orgaPersonViewModel = (OrgaPersonViewModel)obj;
                    setEmailToWebBrowser(orgaPersonViewModel.UserInfo.Name, orgaPersonViewModel.UserInfo.Email);
                    return;
                }
            }

            if (obj != null && obj.GetType() == typeof(OrgaDepartmentViewModel))
            {
                OrgaDepartmentViewModel orgaDepartmentViewModel = (OrgaDepartmentViewModel)obj;
                setEmailToWebBrowser(orgaDepartmentViewModel.DepartmentName, orgaDepartmentViewModel.DeptEmail);
                return;
            }

            obj = e.Data.GetData(typeof(List<OrgaPersonViewModel>));
            if (obj != null)
            {
                List<OrgaPersonViewModel> orgaPersonViewModels = (List<OrgaPersonViewModel>)obj;
                foreach (OrgaPersonViewModel orgaPersonViewModel in orgaPersonViewModels)
                {
                    setEmailToWebBrowser(orgaPersonViewModel.UserInfo.Name, orgaPersonViewModel.UserInfo.Email);
                }
            }
        }
        #endregion
        /// <summary>
        /// Public entry point for list refreshes; NoteMailReflashEvent calls it for every
        /// notification.
        /// </summary>
        public void reLoadList()
        {
            reloadList();
        }

        /// <summary>
        /// Tells NoteMailReqeustManager that requestUrl has finished loading, then fills in the
        /// recipient given by SetEmail and SetName; only email is checked, so name may still be
        /// null.
        /// </summary>
        public void writePageLoadComplete()
        {
            NoteMailReqeustManager.GetInstance().CompleteTask(requestUrl);

            if (email != null && !email.Equals(""))
            {
                setEmailToWebBrowser(name,email) ;
            }
        }

        /// <summary>
        /// Same outcome as jsSendComplete, for callers that already have a bool and are on the UI
        /// thread.
        /// </summary>
        public void sendMailComplete(bool result)
        {
            if (result)
            {
                GOMsgBox.Show(Properties.Resources.MSG_NOTEMAIL_SEND_COMPLETE, this);
                Close();
            }
            else
            {
                GOMsgBox.Show(Properties.Resources.ALERT_NOTEMAIL_SENDFAIL, this);
                Close();
            }
        }
        /// <summary>
        /// The title bar presenter shows only the page title, while the window Title becomes the
        /// mode label, a colon and the page title.
        /// </summary>
        public void setTitle(string title)
        {
            SetTitleText(title, leftPresenter);
            Title = windowTitle + ":" + title;
        }

        /// <summary>
        /// Refreshes every subscribed list before closing, like jsDeleteComplete but without going
        /// through the Dispatcher.
        /// </summary>
        public void deleteComplete()
        {
            NoteMailEventHandler.Instance().NoteMailReflash(null);
            Close();
        }

        /// <summary>
        /// Unlike jsDownloadAll, this passes the current window to the downloader instead of null.
        /// </summary>
        public void downloadAll(string url)
        {
            DownloaderWindow downloader = new DownloaderWindow(this, url, "attachAll.zip");
            downloader.Show();
        }
    }
}
