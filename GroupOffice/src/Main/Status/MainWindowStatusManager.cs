/*
 * Builds the tray icon menu and the title-bar context menu from one shared list of menu kinds and
 * routes every click to a matching public event. It also shows or hides entries according to
 * login, logout and lock state. Both menus are indexed by the MenuType value, so the enum,
 * MENU_TEXT and the visibility array must stay in the same order. SetMainContextMenuVisible skips
 * any menu whose initializer has not run yet. On logout the manager also moves the main window to
 * the login page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GroupOffice.Properties;
using GroupOffice.Util;
using WinForms = System.Windows.Forms;

namespace GroupOffice.Main.Status
{
    /// <summary>
    /// MainWindow 상태: 트레이 아이콘과 타이틀 메뉴(열기, 버전, 설정, 오늘 설정, 저장한 대화, 알림톡, 프로필, 로그아웃, 잠금, 서버 초기화, 종료),
    /// 로그인/로그아웃/잠금 상태에 따라 보이는 메뉴, 로그아웃 때 로그인 페이지로
    /// </summary>
    public class MainWindowStatusManager
    {
        /// <summary>
        /// Each event starts with an empty delegate, so raising it needs no null check even when
        /// nothing has subscribed.
        /// </summary>
        public event Action<object> OpenEvent = delegate { };
        public event Action<object> VersionEvent = delegate { };
        public event Action<object> ConfigEvent = delegate { };
        public event Action<object> TodayConfigEvent = delegate { };
        public event Action<object> SaveChatEvent = delegate { };
        public event Action<object> AlimTalkEvent = delegate { };
        public event Action<object> ProfileEvent = delegate { };
        public event Action<object> LogoutEvent = delegate { };
        public event Action LockEvent = delegate { };
        public event Action<object> ServerInitEvent = delegate { };
        public event Action<object> ExitEvent = delegate { };

        /// <summary>
        /// Order must match MENU_TEXT: each menu item is created at the index of its enum value,
        /// and that index is cast back to the enum for the click handler.
        /// </summary>
        private enum MenuType { OPEN, VERSION, CONFIG, TODAY_CONFIG, SAVE_CHAT, ALIM_TALK, PROFILE, LOGOUT, LOCK, SERVER_INIT, EXIT }

        private static readonly string[] MENU_TEXT = { "열기", "버전 정보", "환경 설정", "오늘 설정", "저장한 대화", "알림톡", "내 프로필", "로그아웃", "잠금", "서버 초기화", "종료" };

        private MainWindow mMainWindow;
        private WinForms.NotifyIcon mNotifyIcon;
        private WinForms.ToolStripItem[] mTrayItems;
        private MenuItem[] mTitleItems;

        public MainWindowStatusManager(MainWindow mainWindow)
        {
            mMainWindow = mainWindow;
        }

        /// <summary>
        /// Translates a clicked menu kind into its event; LOCK raises a parameterless event, and
        /// every other kind passes this manager as the sender.
        /// </summary>
        private void MenuEvent(MenuType type)
        {
            switch (type)
            {
                case MenuType.OPEN: OpenEvent(this); break;
                case MenuType.VERSION: VersionEvent(this); break;
                case MenuType.CONFIG: ConfigEvent(this); break;
                case MenuType.TODAY_CONFIG: TodayConfigEvent(this); break;
                case MenuType.SAVE_CHAT: SaveChatEvent(this); break;
                case MenuType.ALIM_TALK: AlimTalkEvent(this); break;
                case MenuType.PROFILE: ProfileEvent(this); break;
                case MenuType.LOGOUT: LogoutEvent(this); break;
                case MenuType.LOCK: LockEvent(); break;
                case MenuType.SERVER_INIT: ServerInitEvent(this); break;
                case MenuType.EXIT: ExitEvent(this); break;
            }
        }

        public void InitializeTrayNotifyIcon()
        {
            mNotifyIcon = new WinForms.NotifyIcon();
            mNotifyIcon.Icon = Resources.icon32;
            mNotifyIcon.Text = ControlUtil.GetAppTitleString();
            mNotifyIcon.ContextMenuStrip = new WinForms.ContextMenuStrip();
            mTrayItems = new WinForms.ToolStripItem[MENU_TEXT.Length];
            for (int i = 0; i < MENU_TEXT.Length; i++)
            {
                // Copied into a local inside the loop so each click handler captures its own menu
                // kind rather than the shared loop counter, which would end at MENU_TEXT.Length.
                MenuType type = (MenuType)i;
                mTrayItems[i] = mNotifyIcon.ContextMenuStrip.Items.Add(MENU_TEXT[i], null, (sender, e) => MenuEvent(type));
            }
            // Double-clicking the tray icon acts like the Open entry.
            mNotifyIcon.DoubleClick += (sender, e) => OpenEvent(this);
            mNotifyIcon.Visible = true;
        }

        // 타이틀의 메뉴 버튼(MainContextMenu)에 메뉴 채우기: 창이 열려 있으므로 "열기"는 없음
        public void InitializeMainContextMenuEvent()
        {
            ContextMenu menu = mMainWindow._MainContextMenuButton.ContextMenu;
            mTitleItems = new MenuItem[MENU_TEXT.Length];
            // Starts at VERSION, so the OPEN slot of mTitleItems stays null, and later code must
            // check for null at that index.
            for (int i = (int)MenuType.VERSION; i < MENU_TEXT.Length; i++)
            {
                MenuType type = (MenuType)i;
                mTitleItems[i] = new MenuItem();
                mTitleItems[i].Header = MENU_TEXT[i];
                mTitleItems[i].Click += (sender, e) => MenuEvent(type);
                menu.Items.Add(mTitleItems[i]);
            }
        }

        public void SetMainContextMenuVisible(ContextMenuType type)
        {
            // TYPE_UNLOCK counts as logged in. With any other non-lock type, such as logout, both
            // flags are false, so only Open, Version, Server init and Exit stay visible.
            bool login = type == ContextMenuType.TYPE_LOGIN || type == ContextMenuType.TYPE_UNLOCK;
            bool locked = type == ContextMenuType.TYPE_LOCK;

            bool[] visible = new bool[MENU_TEXT.Length];
            visible[(int)MenuType.OPEN] = true;
            visible[(int)MenuType.VERSION] = !locked;
            visible[(int)MenuType.CONFIG] = login;
            visible[(int)MenuType.TODAY_CONFIG] = login;
            visible[(int)MenuType.SAVE_CHAT] = login;
            visible[(int)MenuType.ALIM_TALK] = login;
            visible[(int)MenuType.PROFILE] = login;
            visible[(int)MenuType.LOGOUT] = login;
            // While locked, the Lock entry stays visible so it can unlock, and its text switches
            // to the unlock label. Locked state shows only Open, Lock and Exit.
            visible[(int)MenuType.LOCK] = login || locked;
            visible[(int)MenuType.SERVER_INIT] = !locked;
            visible[(int)MenuType.EXIT] = true;
            string lockText = locked ? Resources.MENU_UNLOCK : MENU_TEXT[(int)MenuType.LOCK];

            for (int i = 0; i < MENU_TEXT.Length; i++)
            {
                if (mTrayItems != null)
                {
                    mTrayItems[i].Visible = visible[i];
                }
                // The per-item null check covers the OPEN slot, which the title menu never fills.
                if (mTitleItems != null && mTitleItems[i] != null)
                {
                    mTitleItems[i].Visibility = visible[i] ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            if (mTrayItems != null)
            {
                mTrayItems[(int)MenuType.LOCK].Text = lockText;
            }
            if (mTitleItems != null)
            {
                // The LOCK slot is always filled in the title menu, so only the array itself needs
                // the null check here.
                mTitleItems[(int)MenuType.LOCK].Header = lockText;
            }
        }

        public void SetLoginUI()
        {
            SetMainContextMenuVisible(ContextMenuType.TYPE_LOGIN);
        }

        // 로그인 페이지로, 연결이 끊긴 경우(RELOGIN) 잠시 뒤 다시 로그인
        public void SetLogoutUI(LogoutType type)
        {
            Logger.writeInfo("MainWindowStatusManager/SetLogoutUI type=", type.ToString());
            // Moves to the login page before updating the menus; for RELOGIN it then asks the
            // login page to log in again after a delay.
            mMainWindow.moveLoginPage();
            SetMainContextMenuVisible(ContextMenuType.TYPE_LOGOUT);
            if (type == LogoutType.RELOGIN)
            {
                mMainWindow.loginPage.DelayLogin();
            }
        }

        // 새 대화 알림: 트레이 아이콘의 풍선 도움말
        public void ShowBalloonTip(string title, string message)
        {
            if (mNotifyIcon != null)
            {
                // The timeout argument is 3000 ms; nothing happens before the tray icon is created
                // or after it is disposed.
                mNotifyIcon.ShowBalloonTip(3000, title, message, WinForms.ToolTipIcon.Info);
            }
        }

        public void DisposeTrayIcon()
        {
            if (mNotifyIcon != null)
            {
                // Hidden before disposing, and the field is cleared afterwards, so a second call
                // and any later ShowBalloonTip call do nothing.
                mNotifyIcon.Visible = false;
                mNotifyIcon.Dispose();
                mNotifyIcon = null;
            }
        }
    }
}
