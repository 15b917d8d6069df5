/*
 * Builds the page shown after login and switches among its four tabs inside a single frame. The
 * constructor sets the header, the note-mail button and the link menu, applies the initial counts
 * from MyNewsTO, and reopens the saved tab. SelectTab saves the choice, colours the tab buttons,
 * creates each tab page only on first use and navigates the frame to the cached instance. Count
 * methods keep the chat and notice totals in fields so decrements can be applied locally. The init
 * and NotifyDataChangeCompany methods drop cached pages so the next SelectTab rebuilds them.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using GroupOffice.Chat;
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Main.Model;
using GroupOffice.NoteMail;
using GroupOffice.NoteMail.TransObject;
using GroupOffice.Notice;
using GroupOffice.Notice.TransObject;
using GroupOffice.Oranization;
using GroupOffice.Organization.Model;
using GroupOffice.Today;

namespace GroupOffice.Main
{
    /// <summary>
    /// 로그인 뒤의 메인 페이지: 조직도, 대화, 알림, 오늘 탭과 새 글 수, 쪽지함, 링크 메뉴
    /// </summary>
    public partial class MainPage : Page
    {
        /// <summary>
        /// The organisation and chat tab colours go through the data context, while the notice and
        /// today tabs have their Background set directly from these strings.
        /// </summary>
        private const string SELECTED_TAB_COLOR = "#B5C6FF";
        private const string TAB_COLOR = "Transparent";

        private MainWindow mMainWindow;
        private MainPageDataContext mDataContext = new MainPageDataContext();
        private LinkMenuController mLinkMenuController;

        private OrganizationPage mOrganizationPage;
        private RecentChatPage mRecentChatPage;
        private NoticePage mNoticePage;
        private TodayPage mTodayPage;

        /// <summary>
        /// This is the tab shown when no valid saved tab exists.
        /// </summary>
        private TabType mCurrentTab = TabType.ORG;

        /// <summary>
        /// The totals are kept here so DecreaseAlimCount and DecreaseChatNewCount can adjust the
        /// badges without new counts from the server.
        /// </summary>
        private int mChatNewCount;
        private int mAlimUnreadCount;

        public MainPage(MainWindow mainWindow, MyNewsTO mnto)
        {
            mMainWindow = mainWindow;
            mLinkMenuController = new LinkMenuController(mainWindow);
            InitializeComponent();

            mDataContext.UserNamePosition = ApplicationCommonData.data.My.UserName;
            mDataContext.Department = ApplicationCommonData.data.CurruntCompany.CompanyName;
            DataContext = mDataContext;

            _NoteMail.Visibility = ApplicationCommonData.data.functionPolicy.UseNoteMail ? Visibility.Visible : Visibility.Collapsed;
            LinkMenuModel linkMenu = ApplicationCommonData.data.LegacyLinkMenu;
            // The link menu appears only when the model exists and IsShow is set; the load-failure
            // label is removed when loading succeeded.
            if (linkMenu != null && linkMenu.IsShow)
            {
                _LinkMenuPanel.Visibility = Visibility.Visible;
                _LinkMenuList.ItemsSource = linkMenu.Items;
                if (!linkMenu.IsLoadFail)
                {
                    _LinkMenuPanel.Children.Remove(_LinkMenuLoadFail);
                }
                _LinkMenuToggle.IsChecked = ApplicationConfigData.GetConfig().GetLinkMenuOpenState();
            }

            if (mnto != null)
            {
                SetTabNewCount(mnto);
            }

            int lastTab;
            // The saved value must parse as an int and be a defined TabType member; an empty or
            // non-numeric value keeps ORG.
            if (int.TryParse(ApplicationConfigData.GetConfig().GetLaskTabIndex(), out lastTab) && Enum.IsDefined(typeof(TabType), lastTab))
            {
                mCurrentTab = (TabType)lastTab;
            }
            SelectTab(mCurrentTab);
        }

        private void Tab_Click(object sender, RoutedEventArgs e)
        {
            // Each tab button's Tag must hold a TabType member name, because Enum.Parse throws for
            // any other text.
            SelectTab((TabType)Enum.Parse(typeof(TabType), (string)((Button)sender).Tag));
        }

        private void SelectTab(TabType tab)
        {
            mCurrentTab = tab;
            // The tab index is saved on every selection, including the one from the constructor,
            // so the next start reopens the same tab.
            ApplicationConfigData.GetConfig().SetLaskTabIndex(((int)tab).ToString());

            mDataContext.OrgTabColor = tab == TabType.ORG ? SELECTED_TAB_COLOR : TAB_COLOR;
            mDataContext.ChatTabColor = tab == TabType.CHAT ? SELECTED_TAB_COLOR : TAB_COLOR;
            _AlimTab.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString(tab == TabType.Alim ? SELECTED_TAB_COLOR : TAB_COLOR);
            _TodayTab.Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString(tab == TabType.TODAY ? SELECTED_TAB_COLOR : TAB_COLOR);

            switch (tab)
            {
                case TabType.ORG:
                    if (mOrganizationPage == null)
                    {
                        // 내 부서(첫 번째 소속 부서)를 펼쳐 선택한다
                        UserInfoModel my = UsersInfoMap.Instance().usersInfoMap[ApplicationCommonData.data.My.UserId] as UserInfoModel;
                        // A user entry that is not a UserInfoModel, or that has no departments,
                        // passes a null department id.
                        mOrganizationPage = new OrganizationPage(mMainWindow, my == null ? null : my.Depts.FirstOrDefault()?.DepartmentId);
                    }
                    _TabFrame.Navigate(mOrganizationPage);
                    break;
                case TabType.CHAT:
                    // The chat page is created on the first visit and refreshed with Reflash on
                    // later visits.
                    if (mRecentChatPage == null)
                    {
                        mRecentChatPage = new RecentChatPage(mMainWindow, this);
                    }
                    else
                    {
                        mRecentChatPage.Reflash();
                    }
                    _TabFrame.Navigate(mRecentChatPage);
                    break;
                case TabType.Alim:
                    if (mNoticePage == null)
                    {
                        mNoticePage = new NoticePage(this);
                    }
                    // New notices are checked on every visit to the tab, whether the page is new
                    // or cached.
                    mNoticePage.CheckNewNotice();
                    _TabFrame.Navigate(mNoticePage);
                    break;
                case TabType.TODAY:
                    if (mTodayPage == null)
                    {
                        mTodayPage = new TodayPage(mMainWindow);
                    }
                    _TabFrame.Navigate(mTodayPage);
                    break;
            }
        }

        private void _TabFrame_Navigated(object sender, NavigationEventArgs e)
        {
            // Every navigation removes the back entry, so the frame journal holds no earlier tab
            // pages; the pages stay alive only through the fields above.
            _TabFrame.NavigationService.RemoveBackEntry();
        }

        public TabType GetCurrentTabType()
        {
            return mCurrentTab;
        }

        private static void SetCount(TextBlock countText, int count)
        {
            // The badge shows at most "99+": for example, 150 shows "99+" and 0 hides the badge.
            countText.Text = count > 99 ? "99+" : count.ToString();
            countText.Visibility = count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private static int ToCount(string count)
        {
            int value;
            // A null or non-numeric count string counts as 0.
            return int.TryParse(count, out value) ? value : 0;
        }

        // 새 대화 수, 읽지 않은 알림 수, 새 알림 표시
        public void SetTabNewCount(MyNewsTO myNewsTO)
        {
            // A missing reply or missing data leaves the current counts and badges unchanged.
            if (myNewsTO == null || myNewsTO.data == null)
            {
                return;
            }
            mChatNewCount = ToCount(myNewsTO.data.unreadChatMessageCount);
            mAlimUnreadCount = ToCount(myNewsTO.data.unreadNotiCount);
            SetCount(_ChatCount, mChatNewCount);
            SetCount(_AlimCount, mAlimUnreadCount);
            // The new-notice mark depends only on newNotiCount, not on the unread count.
            _AlimNew.Visibility = ToCount(myNewsTO.data.newNotiCount) > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        public void SetNoteMailNewCount(NoteMailCountTO obj)
        {
            // obj.data holds the count as a string and goes through ToCount, so a non-numeric
            // value hides the badge.
            SetCount(_NoteMailCount, ToCount(obj.data));
        }

        public void ClearTabNotiNewCount()
        {
            _AlimNew.Visibility = Visibility.Collapsed;
        }

        public void DecreaseAlimCount()
        {
            // The count is clamped at zero, so a decrement at 0 stays 0.
            mAlimUnreadCount = Math.Max(0, mAlimUnreadCount - 1);
            SetCount(_AlimCount, mAlimUnreadCount);
        }

        public void ResetAlimNewCount()
        {
            mAlimUnreadCount = 0;
            SetCount(_AlimCount, mAlimUnreadCount);
            _AlimNew.Visibility = Visibility.Collapsed;
        }

        public void DecreaseChatNewCount(int unReadCnt)
        {
            // The count cannot go below zero: for example, 5 new chats minus unReadCnt 8 gives 0.
            mChatNewCount = Math.Max(0, mChatNewCount - unReadCnt);
            SetCount(_ChatCount, mChatNewCount);
        }

        // 조직도 다시 받은 뒤 (환경 설정)
        public void initOrganization()
        {
            // Only the organisation page is dropped; it is rebuilt now if visible, otherwise on
            // its next selection.
            mOrganizationPage = null;
            if (mCurrentTab == TabType.ORG)
            {
                SelectTab(TabType.ORG);
            }
        }

        // 오늘 항목 순서를 바꾼 뒤 (오늘 설정)
        public void initToday()
        {
            if (mTodayPage != null)
            {
                // The Today page is destroyed before its reference is dropped, and it is rebuilt
                // only if that tab is the current one.
                mTodayPage.DestroyPage();
                mTodayPage = null;
            }
            if (mCurrentTab == TabType.TODAY)
            {
                SelectTab(TabType.TODAY);
            }
        }

        // 잠금 해제 뒤: 보이는 탭을 새로
        public void RefreshCurrentTabInfo()
        {
            switch (mCurrentTab)
            {
                case TabType.ORG:
                    if (mOrganizationPage != null) mOrganizationPage.refreshData();
                    break;
                case TabType.CHAT:
                    if (mRecentChatPage != null) mRecentChatPage.Reflash();
                    break;
                case TabType.Alim:
                    if (mNoticePage != null) mNoticePage.CheckNewNotice();
                    break;
                case TabType.TODAY:
                    if (mTodayPage != null) mTodayPage.refreshData();
                    break;
            }
        }

        // 회사를 바꾼 뒤: 탭을 새 회사로 다시 만든다
        public void NotifyDataChangeCompany()
        {
            mDataContext.Department = ApplicationCommonData.data.CurruntCompany.CompanyName;
            // DestroyPage runs before the references are cleared; only the current tab is rebuilt
            // now, and the others are rebuilt when selected.
            DestroyPage();
            mOrganizationPage = null;
            mRecentChatPage = null;
            mNoticePage = null;
            mTodayPage = null;
            SelectTab(mCurrentTab);
        }

        // 로그아웃, 연결 끊김
        public void DestroyPage()
        {
            // Only the chat and today pages have DestroyPage called here; the organisation and
            // notice pages are just dereferenced by callers.
            if (mRecentChatPage != null)
            {
                mRecentChatPage.DestroyPage();
            }
            if (mTodayPage != null)
            {
                mTodayPage.DestroyPage();
            }
        }

        private void _NoteMail_Click(object sender, RoutedEventArgs e)
        {
            NoteWindowCallManager.GetInstance().callNoteUrl(UrlManager.APP_NOTEMAIL);
        }

        // 링크 메뉴 열기/닫기: 다음 실행에도 같은 상태로
        private void _LinkMenuToggle_Changed(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, so only true counts as open; the state is saved so the next
            // start opens the menu the same way.
            bool isOpen = _LinkMenuToggle.IsChecked == true;
            ApplicationConfigData.GetConfig().SetLinkMenuOpenState(isOpen);
            mDataContext.LegacyLinkMenuButtonTooltip = isOpen ? Properties.Resources.LAB_LINKMENU_CLOSE : Properties.Resources.LAB_LINKMENU_OPEN;
        }

        private void LinkMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The Tag is read with "as", so a button whose Tag is not a LinkMenuItem passes null.
            mLinkMenuController.ExecuteLinkMenu(((Button)sender).Tag as LinkMenuItem);
        }
    }
}
