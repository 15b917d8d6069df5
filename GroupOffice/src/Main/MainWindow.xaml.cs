/*
 * Hosts the messenger's main shell window: it starts on a login page, moves to the main page after
 * login, and minimizes to the tray instead of closing. The constructor wires tray-menu events from
 * MainWindowStatusManager, notification events from singleton handlers, and the duplicate-launch
 * event from App, so most actions arrive as callbacks rather than direct calls. Server results
 * come back through worker and ServerData delegates, and any handler that touches the window is
 * pushed onto the Dispatcher. The fields mMainPage, mLogoutReq and isApplicationExit are shared
 * state across login, lock, logout and close: Logout and ProcessUpdate set isApplicationExit
 * before calling Shutdown, so BaseWindow_Closing lets the close proceed instead of hiding the
 * window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Navigation;

using GroupOffice.Chat;

using GroupOffice.Common;
using GroupOffice.Common.Control;
using GroupOffice.Common.Server;
using GroupOffice.Common.Sqlite;

using GroupOffice.Common.BaseWindow;
using GroupOffice.Config;

using GroupOffice.ImageViewer;
using GroupOffice.Login;
using GroupOffice.Login.TransObject;
using GroupOffice.Main.Status;
using GroupOffice.NoteMail;
using GroupOffice.NoteMail.TransObject;
using GroupOffice.Notice.TransObject;
using GroupOffice.Organization.Model;
using GroupOffice.Properties;
using GroupOffice.SaveChat;
using GroupOffice.Service;
using GroupOffice.Service.TransObject;
using GroupOffice.Util;
using GroupOffice.AttachFile;
using GroupOffice.attchFile;
using GroupOffice.Chat.TransObject;
using GroupOffice.Login.Worker;

namespace GroupOffice.Main
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : BaseWindow
    {
        /// <summary>
        /// Owns the tray icon and context-menu state; every tray menu action reaches this window
        /// through the events subscribed in the constructor.
        /// </summary>
        private MainWindowStatusManager WindowStatusMgt;
        /// <summary>
        /// Created when the window loads and navigated to by moveLoginPage; public so other code
        /// can reach the page that this window hosts.
        /// </summary>
        public LoginPage loginPage;

        /// <summary>
        /// Holds the logout request in flight; Logout reuses the slot only once the previous
        /// request reports IsComplete, so a second logout during a pending one is dropped.
        /// </summary>
        private ServerData mLogoutReq=null;
        /// <summary>
        /// Read by BaseWindow_Closing: while false, a close request is cancelled and the window
        /// only hides to the tray; set to true just before Shutdown so the real close can go
        /// through.
        /// </summary>
        private bool isApplicationExit = false;

       
        /// <summary>
        /// Set from the "MainContextMenu" resource in SetOnTitleButton; MainContextMenu_Click opens
        /// its ContextMenu below it.
        /// </summary>
        public System.Windows.Controls.Button _MainContextMenuButton;

        /// <summary>
        /// Stays null until moveMainPage runs after login, so the handlers that can fire before
        /// then check it first.
        /// </summary>
        private MainPage mMainPage;

        /// <summary>
        /// Registers with App, subscribes to the status manager and the notification singletons,
        /// and builds the tray icon; the login page itself is only created later, in
        /// BaseWindow_Loaded.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            Title = ControlUtil.GetAppTitleString();
            // Passes this window's type with the key "onlyone" to SetWindowIdentityValue.
            SetWindowIdentityValue(this.GetType(), "onlyone");

            // apppication set
            App app = Application.Current as App;
            // Makes this window the application's main window, so owner-less dialogs and App-level
            // code refer to it.
            app.MainWindow = this;
            
            // initialize MainWindow status
            WindowStatusMgt = new MainWindowStatusManager(this);
            // Each tray or context-menu action of the status manager maps to one handler below;
            // the manager raises them, and this window decides what each action does.
            WindowStatusMgt.OpenEvent += OpenEvent;	// open
            WindowStatusMgt.VersionEvent += VersionEvent;	// version
            WindowStatusMgt.ConfigEvent += ConfigEvent;	// config 
            WindowStatusMgt.TodayConfigEvent += TodayConfigEvent;	// config
            WindowStatusMgt.SaveChatEvent += SaveChatEvent;	// save chat
            WindowStatusMgt.AlimTalkEvent += AlimTalkEvent;	// alim talk
            WindowStatusMgt.ProfileEvent += ProfileEvent;	// profile
            WindowStatusMgt.LogoutEvent += LogoutEvent;	// logout
            WindowStatusMgt.LockEvent += LockEvent;	// lock
            WindowStatusMgt.ServerInitEvent += ServerInitEvent;	// server init
            WindowStatusMgt.ExitEvent += ExitEvent;	// exit
            
            
            //trayicon initialize
            WindowStatusMgt.InitializeTrayNotifyIcon();

            //Main page Frame
            _MainFrame.Navigated += _MainFrame_Navigated;

            //Notifier event
            TaskBarNotiEventHandler.Instance().XmppNotify += TaskBarNotifierEvent;
            // These handlers can be raised from non-UI code; the ones that touch windows
            // (ForbiddenLogoutEvent, LockEvent()) marshal through the Dispatcher themselves.
            TaskBarNotiEventHandler.Instance().MyNewsUpdate += MyNewsUpdateEvent;
            TaskBarNotiEventHandler.Instance().ForbiddenLogout += ForbiddenLogoutEvent;
            // Binds the parameterless LockEvent overload, which dispatches to the UI thread before
            // locking.
            MyStatusChangeEventHandler.getInstance().LockMessenger += this.LockEvent;
            MyStatusChangeEventHandler.getInstance().StatusChange += MyStatusChangeEvent;

            // Raised when the app is launched a second time; the existing instance brings its
            // window forward on the UI thread instead of starting another copy.
            app.ReplicateExeEvent += delegate (string msg)
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(
                    delegate
                    {
                        OpenWindow();
                    }));
            };
        }

        /// <summary>
        /// A stored coordinate of -1 means no saved value, so that axis keeps the window's current
        /// position; for example left=-1 with top=200 moves the window vertically only.
        /// </summary>
        private void RestoreLastedWindowPosition()
        {
            double left = ApplicationConfigData.GetConfig().GetMainWindowLeft();
            double top = ApplicationConfigData.GetConfig().GetMainWindowTop();
            
            if (left != -1)
            {
                Left = left;
            }

            if (top != -1)
            {
                Top = top;
            }

            // Called even when neither value was restored, so the position always passes through
            // ReviseWindowPosition.
            ReviseWindowPosition();
        }

        /// <summary>
        /// Uses a new NotiWorker per call; the completion handler applies the counts to the main
        /// page and then clears the worker's delegates so that the closure is not kept on the
        /// worker.
        /// </summary>
        private void GetMyNewCount()
        {
            GroupOffice.Notice.Worker.NotiWorker mNotiWorker = new GroupOffice.Notice.Worker.NotiWorker();
            mNotiWorker.CommandComplete += delegate (CommandResultTO obj)
            {
                CommandResultTO crto = obj;

                try
                {

                    // Any code other than SUCCESS leaves the tab badges unchanged; the exception
                    // path only logs, so a bad result never reaches the UI thread as an error.
                    if (crto.code.Equals(GOExCode.SUCCESS))
                    {
                        if (mMainPage != null)
                        {
                            mMainPage.SetTabNewCount(crto.obj as MyNewsTO);
                        }
                    }

                    if (mNotiWorker != null)
                    {
                        mNotiWorker.ClearCommandCompleteDelegate();
                    }
                }
                catch (Exception e)
                {
                    Logger.writeError(new string[] { "MainWindow/GetMyNewCount() Exception " + e.Message + " crto=" + crto });
                }
            };
            mNotiWorker.GetMyNewsCommand();
        }

        /// <summary>
        /// Does nothing when the note-mail function is turned off by policy; otherwise it asks the
        /// server for the count and pushes it to the main page when the call succeeds.
        /// </summary>
        private void GetNoteMailNewCount()
        {
            if (!ApplicationCommonData.data.functionPolicy.UseNoteMail)
            {
                return;
            }
            GroupOffice.NoteMail.Worker.NoteMailWorker mNoteMailWorker = new GroupOffice.NoteMail.Worker.NoteMailWorker();
            mNoteMailWorker.CommandComplete += delegate (CommandResultTO obj)
            {
                if (obj.code.Equals(GOExCode.SUCCESS))
                {
                    if (mMainPage != null) { 
                    // The result is cast directly, so a SUCCESS result is expected to carry a
                    // NoteMailCountTO.
                    mMainPage.SetNoteMailNewCount((NoteMailCountTO)obj.obj);
                    }
                }
            };
            mNoteMailWorker.GetNoteMailCountCommand();
        }

        /// <summary>
        /// Reads the tab from mMainPage directly, so it needs the main page to have been created by
        /// moveMainPage.
        /// </summary>
        public TabType GetCurrentMainTabType()
        {
            return mMainPage.GetCurrentTabType();
        }

        #region APPLICATION METHODs
        /// <summary>
        /// delegate - 5
        /// </summary>
        /// <param name="nmto"></param>

        private void IsOtherPCClientConnect(NotiMessageTO nmto)
        {
            // server check
            string serverContext = UrlManager.getDefaultServerURL();
            // Without a default server URL no conflict check can be run, so the notice is ignored.
            if (serverContext == null)
            {
                return;
            }

            // Compares the raw type case-sensitively with "auth", while TaskBarNotifierEvent
            // compares an upper-cased copy with TYPE_AUTH.
            if (!nmto.type.Equals("auth"))
            {
                return;
            }

            Logger.writeDebug(new string[] { "MainWindow/IsOtherPCClientConnect nmto.type=" + nmto.type + ", nmto.sessionId=" + nmto.sessionId });
            // Asks the server whether the session id in the notice conflicts with this client's
            // session; any result other than SUCCESS logs the user out and shows the conflict
            // alert on the UI thread.
            ReLoginTask.GetInstance().CheckConflictSessionCommand(nmto.sessionId, delegate (LoginTO obj)
            {
                Logger.writeInfo(new string[] { "MainWindow/IsOtherPCClientConnect " + obj.code });
                if (!obj.code.Equals(GOExCode.SUCCESS))
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(
                    delegate
                   {
                       Logout(LogoutType.LOGOUT);

                       GOMsgBox.Show(Properties.Resources.ALERT_CONFLICT_LOGIN,this, null);
                   }
                ));
                }
            }
               );
        }

        /// <summary>
        /// The forbidden-logout notice can arrive off the UI thread, so the full logout runs
        /// through the Dispatcher.
        /// </summary>
        private void ForbiddenLogoutEvent(object obj)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(
                    delegate
                   {
                       Logout(LogoutType.LOGOUT);
                   }
                ));
        }

        /// <summary>
        /// Refreshes the news counts only while the main page exists and the window is both visible
        /// and shown in the taskbar; while it is hidden in the tray or locked, updates are skipped.
        /// </summary>
        private void MyNewsUpdateEvent(object obj)
        {
            if (mMainPage != null)
            {
                if (ShowInTaskbar && IsVisible)
                {
                    GetMyNewCount();
                }
            }
        }

        /// <summary>
        /// Dispatches on the exact runtime type of the notice. An AUTH NotiMessageTO only runs the
        /// conflict check and returns early, with no popup and no count refresh. A NOTE one
        /// refreshes note-mail counts and lists and may auto-open the note before the popup. A
        /// ChatMessageTO only gets a popup. A NoteMailCountTO only triggers a count request. Every
        /// case that does not return early ends with a news-count refresh once the main page
        /// exists.
        /// </summary>
        private void TaskBarNotifierEvent(object obj)
        {
            Type type = obj.GetType();

            if (type == typeof(NotiMessageTO))
            {
                NotiMessageTO nmto = obj as NotiMessageTO;

                // type find
                string notiMessageType = nmto.type.ToUpper();

                if (NotiMessageTO.TYPE_AUTH.Equals(notiMessageType))
                {
                    IsOtherPCClientConnect(nmto);    // AUTH
                    return;
                }
                else if (NotiMessageTO.TYPE_NOTE.Equals(notiMessageType))
                {
                    GetNoteMailNewCount();
                    NoteMailEventHandler.Instance().NoteMailReflash(null);

                    // With auto-open on, the received note opens from the notice's link URL in
                    // addition to the popup below.
                    if (ApplicationConfigData.GetConfig().GetNoteMailAutoOpenFlag())
                    {
                        NoteWindowCallManager.GetInstance().callRecvNoteMail(nmto.linkUrl);
                    }
                }

                // Both the popup and the alert sound follow their own config flags; with the popup
                // off, the sound can still play.
                showTaskBarNotifier(obj);
                if (ApplicationConfigData.GetConfig().GetAlimSoundFlag())
                {
                    ControlUtil.PlayAlimSound();
                }
            }
            else if (type == typeof(ChatMessageTO))
            {
                showTaskBarNotifier(obj);
            }
            else if (obj.GetType() == typeof(NoteMailCountTO))
            {
                GetNoteMailNewCount();
            }

            if (mMainPage != null)
            {
                GetMyNewCount();
            }

        }

        /// <summary>
        /// Builds a TaskNotifierView for chat and notice messages only when popups are enabled in
        /// config; any other type is logged and no window is shown.
        /// </summary>
        private void showTaskBarNotifier(object obj)
        {
            if (!ApplicationConfigData.GetConfig().GetAlimPopupFlag())
            {
                return;
            }

            TaskNotifierView notiView = new TaskNotifierView();
            Type objType = obj.GetType();

            // Uses exact GetType comparisons, so a subclass of these message types falls into the
            // logged else branch.
            if (objType == typeof(ChatMessageTO))
            {
                notiView.SetNotiObjetct(obj as ChatMessageTO);
            }
            else if (objType == typeof(NotiMessageTO))
            {
                notiView.SetNotiObjetct(obj as NotiMessageTO);
            }
            else
            {
                Logger.writeInfo(new string[] { "MainWindow/showTaskBarNotifier An object of undefined type." });
                return;
            }

            notiView.Show();
        }
        #endregion

        #region EVENT METHODs

        /// <summary>
        /// Main Frame Navigated시, 항상 첫페이지로 가도록
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _MainFrame_Navigated(object sender, NavigationEventArgs e)
        {
            // Removes the journal entry left by each navigation, so the frame keeps no back
            // history and cannot return from the main page to the login page by back navigation.
            _MainFrame.NavigationService.RemoveBackEntry();
        }

        /// <summary>
        /// Task바에 아이콘 남게 닫기
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void WindowCloseClick(object sender, RoutedEventArgs e)
        {
            // The title-bar close button only hides the window from the taskbar and screen; the
            // process and tray icon stay alive, and OpenWindow brings the window back.
            this.WindowState = WindowState.Minimized;
            this.ShowInTaskbar = false;

            this.Hide();
        }

        /// <summary>
        /// When the main window is minimized or hidden, the version window opens modeless;
        /// otherwise it opens as a modal dialog.
        /// </summary>
        private void VersionEvent(object sender)
        {
            VersionWindow version = new VersionWindow();
            if (this.WindowState == WindowState.Minimized)
            {
                version.Show();
            }
            else
            {
                version.ShowDialog();
            }
        }

        private void OpenEvent(object sender)
        {
            OpenWindow();
        }

        /// <summary>
        /// Has three outcomes: when locked, the unlock dialog runs instead; a window hidden to the
        /// tray (ShowInTaskbar false) is shown again and restored to Normal; a visible window is
        /// activated if Normal, or restored if minimized.
        /// </summary>
        private void OpenWindow()
        {
            if (ApplicationCommonData.data.IsLock)
            {
                UnlockConfirm();
            }
            else
            {
                if (!this.ShowInTaskbar)
                {
                    this.ShowInTaskbar = true;
                    this.Show();
                    this.WindowState = WindowState.Normal;
                }
                else
                {
                    if (this.WindowState == WindowState.Normal)
                    {
                        this.Activate();
                    }
                    else
                    {
                        this.WindowState = WindowState.Normal;
                    }
                }
            }
        }
        
        /// <summary>
        /// After the config window finishes its member sync, the organization view is reloaded on
        /// the UI thread; like VersionEvent, it opens modeless when minimized and modal otherwise.
        /// </summary>
        private void ConfigEvent(object sender)
        {
            ConfigurationWindow configwindow = new ConfigurationWindow();
            // The completion delegate may be raised off the UI thread, hence the Dispatcher; it
            // reads mMainPage without a null check.
            configwindow.ConfigurationWindowMemberSyncTaskCompleteDelegate += delegate
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(
                    delegate
                   {
                       mMainPage.initOrganization();
                   }
                ));
            };
            if (this.WindowState == WindowState.Minimized)
            {
                configwindow.Show();
            }
            else
            {
                configwindow.ShowDialog();
            }
        }

        /// <summary>
        /// Same pattern as ConfigEvent: once the reorder completes, the today view on the main page
        /// is rebuilt on the UI thread.
        /// </summary>
        private void TodayConfigEvent(object sender)
        {
            TodayConfigWindow todaywindow = new TodayConfigWindow();
            todaywindow.TodayConfigurationWindowReOrderCompleteDelegate += delegate
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(
                    delegate
                   {
                       mMainPage.initToday();
                   }
                ));
            };
            if (WindowState == WindowState.Minimized)
            {
                todaywindow.Show();
            }
            else
            {
                todaywindow.ShowDialog();
            }
        }

        private void SaveChatEvent(object sender)
        {
            // Passes false and this window as the owner to the save-chat list window manager.
            GroupOffice.SaveChat.Worker.SaveChatWindowManager.GetInstance().ShowSaveChatListWindow(false, this);
        }

        private void AlimTalkEvent(object sender)
        {
            // Opens or activates one AlimTalkWindow keyed by the string "AlimTalkWindow".
            ShowActiveSingleWindow(typeof(GroupOffice.AlimTalk.AlimTalkWindow), "AlimTalkWindow", null);
        }

        private void ProfileEvent(object sender)
        {
            // Keys the profile window by the current user id and passes that id as its only
            // parameter, so reopening brings back the same window.
            String id = ApplicationCommonData.data.My.UserId;
            string[] param = new String[] { id };
            ShowActiveSingleWindow(typeof(GroupOffice.Member.IndividualProfileWindow), id, param);
        }

        private void LogoutEvent(object sender)
        {
            Logout(LogoutType.LOGOUT);
        }

        /// <summary>
        /// The dialog comes from a shared accessor; Focus and Activate are tried first, and if it
        /// is still not active it is run modally. A true result clears the lock, switches the menu
        /// to its unlocked state, refreshes the current tab and reopens the window; ReleaseDialog
        /// then runs in either case.
        /// </summary>
        private void UnlockConfirm()
        {
            UnlockConfirmWindow UnlockconfirmDialog = UnlockConfirmWindow.GetUnlockConfirmDialog();
            UnlockconfirmDialog.Focus();
            UnlockconfirmDialog.Activate();
            if (!UnlockconfirmDialog.IsActive)
            {
                // ShowDialog returns a nullable bool; .Value treats the result as always set once
                // the dialog closes.
                if (UnlockconfirmDialog.ShowDialog().Value)
                {
                    ApplicationCommonData.data.IsLock = false;
                    WindowStatusMgt.SetMainContextMenuVisible(ContextMenuType.TYPE_UNLOCK);
                    mMainPage.RefreshCurrentTabInfo();
                    // OpenWindow sees IsLock as false here, so it takes the show or restore branch
                    // rather than calling UnlockConfirm again.
                    OpenWindow();
                }
                UnlockConfirmWindow.ReleaseDialog();
            }
        }

        /// <summary>
        /// Parameterless overload for MyStatusChangeEventHandler.LockMessenger; it marshals to the
        /// UI thread because it touches windows.
        /// </summary>
        private void LockEvent()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(
                    delegate
                    {
                        LockMessenger();
                    }
                ));
        }
        /// <summary>
        /// Tray-menu overload; status-manager events already arrive where the window can be touched
        /// directly.
        /// </summary>
        private void LockEvent(object sender)
        {
            LockMessenger();
        }

        /// <summary>
        /// Toggles the lock: a locked messenger asks to unlock, otherwise every chat, note,
        /// saved-chat, image and attachment window closes, the lock flag and menu state are set,
        /// and the main window hides to the tray.
        /// </summary>
        private void LockMessenger()
        {

            if (ApplicationCommonData.data.IsLock)
            {
                UnlockConfirm();
            }
            else
            {
                ChatWindowManager.AllCloseChatWindow();
                NoteWindowCallManager.GetInstance().AllCloseNoteMailWindow();
                GroupOffice.SaveChat.Worker.SaveChatWindowManager.AllCloseSaveChatWindow();
                ImageViewerWindowManager.AllCloseImageViewerWindow();
                attchFile.AttachFileWindowManager.AllCloseAttachFileWindow();
                AttachFile.AttachImageWindowManager.AllCloseAttachImageWindow();
                // The flag is set only after the secondary windows close; OpenWindow and
                // UnlockConfirm read it to decide whether to show the window or ask for unlock.
                ApplicationCommonData.data.IsLock = true;
                WindowStatusMgt.SetMainContextMenuVisible(ContextMenuType.TYPE_LOCK);
                this.WindowState = WindowState.Minimized;
                this.ShowInTaskbar = false;
                this.Hide();
            }
        }

        /// <summary>
        /// Server init is a logout variant that also resets config and local caches once the server
        /// replies (see Logout).
        /// </summary>
        private void ServerInitEvent(object sender)
        {
            Logout(LogoutType.SERVER_INIT);
        }

        private void ExitEvent(object sender)
        {
            ApplicationExit();
        }
        #endregion

        // 어플리케이션 상태 컨트롤 - start

        /// <summary>
        /// init
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Order matters: the base window is initialized before the saved position is restored,
            // and the context menu starts in its logged-out state before the login page is shown.
            initializeBaseWindow();
            RestoreLastedWindowPosition();

            // set icon
            this.Icon = ImageUtil.IconToBitmapFram(Properties.Resources.icon32, 0);

            DisableMaximizeButton();
            WindowStatusMgt.InitializeMainContextMenuEvent();
            WindowStatusMgt.SetMainContextMenuVisible(ContextMenuType.TYPE_LOGOUT);
            
            loginPage = new LoginPage(this);
            _MainFrame.Navigate(loginPage);
        }

        /// <summary>
        /// Starts GOUpdate.exe from the application folder with the given argument, then flags a
        /// real exit so BaseWindow_Closing does not cancel the shutdown.
        /// </summary>
        public void ProcessUpdate(string param)
        {
            Logger.writeDebug(new String[] { "MainWindow/ProcessUpdate param - " + param });
            String path = FileUtil.GetApplicationPath() + "\\GOUpdate.exe";
            System.Diagnostics.Process.Start(path, param);

            this.isApplicationExit = true;
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Closes the singleton unlock dialog and each window family through its manager, then
        /// closes every remaining application window except this one, so the main window survives
        /// logout and login changes.
        /// </summary>
        private void AllApplicationWindowClose()
        {
            UnlockConfirmWindow.ReleaseDialog();
            ChatWindowManager.AllCloseChatWindow();
            NoteWindowCallManager.GetInstance().AllCloseNoteMailWindow();
            GroupOffice.SaveChat.Worker.SaveChatWindowManager.AllCloseSaveChatWindow();
            ImageViewerWindowManager.AllCloseImageViewerWindow();
            attchFile.AttachFileWindowManager.AllCloseAttachFileWindow();
            AttachFile.AttachImageWindowManager.AllCloseAttachImageWindow();

            foreach (System.Windows.Window window in System.Windows.Application.Current.Windows)
            {
                // The type comparison is exact, so only MainWindow itself is skipped.
                if (window.GetType() == typeof(MainWindow)) continue;
                window.Close();
            }
        }


        /// <summary>
        /// Logout() Xmpp TCP connection too.
        /// </summary>
        private void Logout(LogoutType type)
        {
            // Local cleanup (windows, title, user map) runs at once, before the server call, and
            // also when a prior request is still pending. The server's reply then decides the rest
            // by type: LOGOUT tears down the main page and reopens the window, RELOGIN only stops
            // XMPP, SERVER_INIT also resets config and caches, and EXIT shuts the app down.
            Logger.writeInfo(new string[] { "MainWindow/Logout type=" + type });

            // 열려있는 창들 모두 닫기
            this.AllApplicationWindowClose();
            clearTitleCompanyInfo();
            // 마지막 사용자 조직도 정보 삭제
            UsersInfoMap.Instance().usersInfoMap.Clear();
            // Only one logout request is in flight at a time; while the previous ServerData is
            // incomplete, this call logs and returns after the local cleanup.
            if (mLogoutReq == null)
            {
                mLogoutReq = new ServerData();
            }
            else
            {
                if (mLogoutReq.IsComplete())
                {
                    mLogoutReq = new ServerData();
                }
                else
                {
                    Logger.writeInfo(new string[] { "MainWindow/Logout not complete pre worker!!" });
                    return;
                }
            }

            mLogoutReq.delegateServerData += delegate (Object obj)
            {
                LogoutTO lto = obj as LogoutTO;
                // Clearing the user id makes a later ApplicationExit shut down directly instead of
                // logging out again.
                ApplicationCommonData.data.My.UserId = "";
                ApplicationCommonData.data.My.UserName = "";
                // Keeps the host that was in use when logging out.
                ApplicationCommonData.data.WasHost = ApplicationConfigData.GetConfig().GetHost();
                Logger.writeInfo(new string[] { "LoginServerData/logout [" + lto + "]" });
                if (type == LogoutType.LOGOUT)
                {
                    if (mMainPage != null)
                    {
                        mMainPage.DestroyPage();
                        
                    }
                    // Clears any lock before OpenWindow, so a locked messenger that logs out shows
                    // the window rather than the unlock dialog.
                    ApplicationCommonData.data.IsLock = false;
                    App app = Application.Current as App;
                    app.StopXmppService();

                    OpenWindow();

                    
                    // Clears the today layout, today mail and last tab index, so the next login
                    // starts with defaults.
                    ApplicationConfigData.GetConfig().ClearTodaySequence();
                    ApplicationConfigData.GetConfig().ClearTodayMail();
                    ApplicationConfigData.GetConfig().SetLaskTabIndex("");

                    WindowStatusMgt.SetLogoutUI(type);

                }
                else if (type == LogoutType.RELOGIN)
                {
                    App app = Application.Current as App;
                    app.StopXmppService();

                    WindowStatusMgt.SetLogoutUI(type);

                }
                else if (type == LogoutType.SERVER_INIT)
                {
                    App app = Application.Current as App;
                    app.StopXmppService();

                    // Config is re-initialized first; the extra favorite, company, today and tab
                    // values are cleared only when CheckDatabaseVersion returns true.
                    ApplicationConfigData.InitConfig();

                    SqliteData sqliteData = new SqliteData();
                    if (sqliteData.CheckDatabaseVersion())
                    {
                        ApplicationConfigData.GetConfig().SetFavoriteRevnum("");
                        ApplicationConfigData.GetConfig().ClearCompanyConfigs();
                        ApplicationConfigData.GetConfig().ClearTodaySequence();
                        ApplicationConfigData.GetConfig().ClearTodayMail();
                        ApplicationConfigData.GetConfig().SetLaskTabIndex("");
                    }

                    FileUtil.DeleteImageViewerDiaplayImagePath();

                    WindowStatusMgt.SetLogoutUI(type);

                    FileUtil.DeleteThumbnailPath();
                }
                else if (type == LogoutType.EXIT)
                {
                    // Set before Shutdown so the closing handler lets the window close instead of
                    // hiding it.
                    this.isApplicationExit = true;

                    System.Windows.Application.Current.Shutdown();
                }
            };

            Logger.writeInfo(new string[] { "LoginServerData/logout " });
            // Posts the logout with no body; the delegate above runs when the LogoutTO result
            // arrives.
            mLogoutReq.PostAsyncCommand<LogoutTO>(UrlManager.GetServerContext() + UrlManager.URL_LOGOUT, null);
        }

        public void SetLoginUI()
        {
            WindowStatusMgt.SetLoginUI();
        }

        /// <summary>
        /// A null or empty user id means nobody is logged in, so the app shuts down at once;
        /// otherwise the server logout runs first and its EXIT branch performs the shutdown.
        /// </summary>
        public void ApplicationExit()
        {
            if (ApplicationCommonData.data.My.UserId == null || ApplicationCommonData.data.My.UserId.Equals(""))
            {
                this.isApplicationExit = true;
                Application.Current.Shutdown();
            }
            else
            {
                Logout(LogoutType.EXIT);
            }
        }

        // 어플리케이션 상태 컨트롤 - end

        // Title Event - Start

        /// <summary>
        /// title event handling
        /// </summary>
        /// <param name="presenter"></param>
        protected override void SetOnTitleButton(ContentPresenter presenter)
        {
            // Pulls the menu button from the window resources and places it in the title-button
            // slot given by the base window.
            _MainContextMenuButton = (System.Windows.Controls.Button)this.FindResource("MainContextMenu");
            presenter.Content = _MainContextMenuButton;

        }

        protected override void SetOnExtraButton(ContentPresenter presenter)
        {

        }

        /// <summary>
        /// Loads the company title panel and keeps its label and dropdown image in the base fields,
        /// so SetTopCompanyTitleUI and clearTitleCompanyInfo can update them; z-index 99 keeps the
        /// presenter above siblings with a lower z-index.
        /// </summary>
        protected override void SetOnTitleLeft(ContentPresenter presenter)
        {
            StackPanel content = (StackPanel)this.FindResource("CompanyToggle");
            presenter.Content = content;
            mWindowTitleLabel = (TextBlock)LogicalTreeHelper.FindLogicalNode(content, "mWindowTitleLabel");
            mWindowTitleButton = (Image)LogicalTreeHelper.FindLogicalNode(content, "mWindowTitleButton");
            Panel.SetZIndex(presenter, 99);
        }

        private void MainContextMenu_Click(object sender, RoutedEventArgs e)
        {
            // Opens the button's context menu on a normal click and anchors it below the button.
            _MainContextMenuButton.ContextMenu.PlacementTarget = _MainContextMenuButton;
            _MainContextMenuButton.ContextMenu.Placement = PlacementMode.Bottom;
            _MainContextMenuButton.ContextMenu.IsOpen = true;
        }

        //Title Event - end




        //- main ---------------------------------------------------------------------------
        //start

        public void moveMainPage(MyNewsTO mnto)
        {
            // Builds the company switcher and starts XMPP event handling before the main page is
            // created, so the page exists only once the connection events are subscribed.
            SetTopCompanyTitleUI();
            App app = Application.Current as App;
            XmppService xms = app.mXmppService;
            xms.StartXmppEvent();
            xms.chatMessageDispatcher.XmppService_OnSystemTryMessage += Xmpp_OnSystemTrayMessage;
            xms.OnNetworkConnectionClose += Xmpp_OnNetworkConnectionClose;

            // From here on mMainPage is non-null, which turns on the count updates and tab calls
            // that check for it.
            mMainPage = new MainPage(this, mnto);
            _MainFrame.Navigate(mMainPage);
            GetNoteMailNewCount();

            // Asks the logger to remove old log files, passing 30.
            Logger.removeLogFile(30);
        }

        /// <summary>
        /// Lists only companies with a non-empty login id where PC messenger access is allowed,
        /// sorted by sortOrder. The dropdown is attached only for more than one entry; for example,
        /// with three companies of which one has an empty UserLoginId, two menu items remain and
        /// the switcher appears, while a single entry shows just the current company name.
        /// </summary>
        private void SetTopCompanyTitleUI()
        {
            ContextMenu cm = new ContextMenu();
            List<CompanyInfo> clist = new List<CompanyInfo>();
            foreach (DictionaryEntry entry in ApplicationCommonData.data.GroupCompany.GetCompaniesHashtable())
            {
                CompanyInfo info = (CompanyInfo)entry.Value;
                if (info.UserLoginId != null && !info.UserLoginId.Equals("") && info.UserPcMessengerAccessible)
                {
                    clist.Add(info);
                }
            }
            clist = (from order in clist orderby order.sortOrder ascending select order).ToList();
            foreach (CompanyInfo info in clist)
            {
                MenuItem mitem = new MenuItem();
                TextBlock tl = new TextBlock();
                mitem.Click += this.CompanySelectedEvent;
                mitem.Tag = info;
                // Thickness is a struct, so it is copied out, edited, and assigned back for the
                // margin to change.
                Thickness tls = tl.Margin;
                tls.Top = 5;
                tls.Bottom = 5;
                tl.Margin = tls;
                tl.Text = info.CompanyName;
                mitem.Header = tl;
                cm.Items.Add(mitem);
            }

            if (cm.Items.Count > 1)
            {
                mWindowTitleLabel.Text = ApplicationCommonData.data.CurruntCompany.CompanyName;
                mWindowTitleLabel.ContextMenu = cm;
                mWindowTitleButton.Visibility = Visibility.Visible;
                // Both mouse buttons on the arrow image open the company menu under the title
                // label.
                mWindowTitleButton.PreviewMouseLeftButtonDown += mWindowTitleLabel_MouseLeftButtonDown;
                mWindowTitleButton.PreviewMouseRightButtonDown += mWindowTitleLabel_MouseLeftButtonDown;
            }
            else
            {
                mWindowTitleLabel.Text = ApplicationCommonData.data.CurruntCompany.CompanyName;
            }
        }

        /// <summary>
        /// Resets the title to its logged-out state: no name, no switcher menu, and no dropdown
        /// arrow.
        /// </summary>
        private void clearTitleCompanyInfo()
        {
            mWindowTitleLabel.Text = "";
            mWindowTitleLabel.ContextMenu = null;
            mWindowTitleButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Picking the current company does nothing; otherwise a session switch is requested, and
        /// on success the title shows the company returned by the server and the main page reloads
        /// its data, while a failure shows the result in a message box.
        /// </summary>
        private void CompanySelectedEvent(object sender, RoutedEventArgs e)
        {
            CompanyInfo info = (CompanyInfo)((MenuItem)sender).Tag;
            if (info.CompanyId.Equals(ApplicationCommonData.data.CurruntCompany.CompanyId))
            {
                return;
            }
            SessionSwitchWorker mSessionSwitchWorker = new SessionSwitchWorker();
            mSessionSwitchWorker.CommandComplete += delegate (CommandResultTO obj)
            {
                if (obj.code.Equals(GOExCode.SUCCESS))
                {
                    SessionSwitchTO sto = (SessionSwitchTO)obj.obj;
                    mWindowTitleLabel.Text = ApplicationCommonData.data.GroupCompany.GetCompanyInfo(sto.data.companyId).CompanyName;
                    mMainPage.NotifyDataChangeCompany();
                }
                else
                {
                    GOMsgBox.Show(obj, this);
                }
            };
            mSessionSwitchWorker.sessionSwitchCommand(info.CompanyId);
        }

        /// <summary>
        /// Both overloads open the company menu below the title label; one takes RoutedEventArgs
        /// and the other MouseButtonEventArgs.
        /// </summary>
        private void mWindowTitleLabel_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            mWindowTitleLabel.ContextMenu.PlacementTarget = mWindowTitleLabel;
            mWindowTitleLabel.ContextMenu.Placement = PlacementMode.Bottom;
            mWindowTitleLabel.ContextMenu.IsOpen = true;
        }
        private void mWindowTitleLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mWindowTitleLabel.ContextMenu.PlacementTarget = mWindowTitleLabel;
            mWindowTitleLabel.ContextMenu.Placement = PlacementMode.Bottom;
            mWindowTitleLabel.ContextMenu.IsOpen = true;
        }
        //- main ---------------------------------------------------------------------------
        //end



        //- other ---------------------------------------------------------------------------
        //start

        public void moveLoginPage()
        {
            // Closes every secondary window and clears the company title before returning to
            // login.
            AllApplicationWindowClose();
            clearTitleCompanyInfo();
            // When a login page already exists, a fresh instance replaces it before navigating.
            if (loginPage != null)
            {
                loginPage = new LoginPage(this);
            }

            _MainFrame.Navigate(loginPage);

        }
        //- other ---------------------------------------------------------------------------
        //end



        //--xmpp --------------------------------------------------------------------------------------
        //start


        private void Xmpp_OnNetworkConnectionClose(XmppConnectionCloseType xcct)
        {
            // A Conflict close means another client took the session, so a full logout runs with
            // an alert. Any other close tears down the session locally without a server logout
            // call and switches the UI to the relogin state.
            Logger.writeInfo(new string[] { "MainWindow/Xmpp_OnNetworkConnectionClose xcct=" + xcct });

            if (xcct == XmppConnectionCloseType.Conflict)
            {
                Logout(LogoutType.LOGOUT);

                GOMsgBox.Show(Properties.Resources.ALERT_CONFLICT_LOGIN, this, null);
                return;
            }

            // 열려있는 창들 모두 닫기
            ChatWindowManager.AllCloseChatWindow();
            NoteWindowCallManager.GetInstance().AllCloseNoteMailWindow();
            GroupOffice.SaveChat.Worker.SaveChatWindowManager.AllCloseSaveChatWindow();
            ImageViewerWindowManager.AllCloseImageViewerWindow();
            attchFile.AttachFileWindowManager.AllCloseAttachFileWindow();
            AttachFile.AttachImageWindowManager.AllCloseAttachImageWindow();

            // 마지막 사용자 조직도 정보 삭제
            UsersInfoMap.Instance().usersInfoMap.Clear();
            App app = Application.Current as App;
            app.StopXmppService();
            if (mMainPage != null)
            {
                mMainPage.DestroyPage();
            }

            WindowStatusMgt.SetLogoutUI(LogoutType.RELOGIN);
        }

        // 자리 비움/온라인 자동 변경: 조직도의 내 PC 상태 (모든 계열사의 나)
        private void MyStatusChangeEvent(XmppPresenceType status)
        {
            foreach (UserInfoModel uim in UsersInfoMap.Instance().GetRepUsers(ApplicationCommonData.data.My.UserId))
            {
                uim.PcConnectFlag = status;
            }
        }

        /// <summary>
        /// delegate - 4
        /// </summary>
        /// <param name="stmto"></param>
        private void Xmpp_OnSystemTrayMessage(SystemTrayMessageTO stmto)
        {
            // Passes the XMPP tray message's title and text to the tray icon as a balloon tip.
            WindowStatusMgt.ShowBalloonTip(stmto.Title, stmto.Message);
        }

        #region Event Method
        /// <summary>
        /// Opens the sender button's context menu at the button itself and marks the event handled,
        /// so the default opening is skipped; a sender that is not a button, or has no menu, is
        /// ignored.
        /// </summary>
        private void contextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            Button btn = sender as System.Windows.Controls.Button;
            if (btn == null || btn.ContextMenu == null)
            {
                return;
            }
            btn.ContextMenu.PlacementTarget = btn;
            btn.ContextMenu.IsOpen = true;
            e.Handled = true;
        }

        private void NotifyIcon_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        #endregion Event Method

        /// <summary>
        /// The close is cancelled, and the window only hides to the tray, unless an exit was
        /// flagged or App reports a duplicate launch. Only on a real close is the position saved
        /// for RestoreLastedWindowPosition and the tray icon disposed.
        /// </summary>
        private void BaseWindow_Closing(object sender, CancelEventArgs e)
        {

            if (!isApplicationExit && !((App)Application.Current).isDuplication)//x버튼을 누를 시에 비활성화
            {
                this.WindowState = WindowState.Minimized;
                this.ShowInTaskbar = false;
                this.Hide();
                e.Cancel = true;
                return;
            }
            else
            {
                //현재 창의 위치를 컨피그 정보에 넣어줌 - 트레이로 갈때는 안넣음
                ApplicationConfigData.GetConfig().SetMainWindowLeft(this.Left);
                ApplicationConfigData.GetConfig().SetMainWindowTop(this.Top);
            }

            WindowStatusMgt.DisposeTrayIcon();

        }

        /// <summary>
        /// Esc minimizes and hides from the taskbar only while the window is active; unlike the
        /// close button, it does not call Hide.
        /// </summary>
        protected override void EscCloseEvent(object sender, KeyEventArgs e)
        {
            if (this.IsActive)
            {
                this.WindowState = WindowState.Minimized;
                this.ShowInTaskbar = false;
            }
        }


        #region VIEWLOG TEST BUTTON(ctrl+alt+l)

        /// <summary>
        /// View Log Test Button(ctrl+alt+l)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BaseWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Matches only the left Ctrl and left Alt keys; every open LogViewWindow is activated,
            // and a new one opens only when none exists.
            if (e.Key == Key.L && Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.LeftAlt))
            {
                bool find = false;
                foreach (Window window in System.Windows.Application.Current.Windows)
                {
                    if (window is LogViewWindow)
                    {
                        find = true;
                        window.Activate();
                    }
                }
                if (!find)
                {
                    LogViewWindow lvWindow = new LogViewWindow();
                    lvWindow.Show();
                }
            }
        }
        #endregion


    }
}
