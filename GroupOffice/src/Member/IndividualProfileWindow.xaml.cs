/*
 * Shows one user's profile, built from the shared user-info map when the window receives its
 * parameters. OnBaseWindowParams finds the user, binds the model as DataContext and decides
 * whether the chat button shows. It then starts a local-DB query whose callback fills the profile
 * item list. The title is read later from the same mUserInfo. Clicking the photo opens an image
 * viewer for the thumbnail, and the chat button opens a one-to-one chat with this user.
 */
using GroupOffice.Chat;
using GroupOffice.Common;
using GroupOffice.Common.BaseWindow;
using GroupOffice.Common.Sqlite;
using GroupOffice.Define;
using GroupOffice.ImageViewer;
using GroupOffice.ImageViewer.Entity;
using GroupOffice.Organization.Data;
using GroupOffice.Organization.Model;
using GroupOffice.Util;
using System.Windows;
using System.Windows.Controls;

namespace GroupOffice.Member
{
    /// <summary>
    /// 사용자 한 명의 프로필 (ShowActiveSingleWindow 의 인자: { userId })
    /// </summary>
    public partial class IndividualProfileWindow : BaseWindow
    {
        /// <summary>
        /// Set only in OnBaseWindowParams and null until then, a case SetOnTitleLeft handles.
        /// </summary>
        private UserInfoModel mUserInfo;

        public IndividualProfileWindow()
        {
            InitializeComponent();
        }

        protected override void OnBaseWindowParams(object args)
        {
            // args must be a string array whose first element is the user id; any other shape
            // throws here.
            string userId = ((string[])args)[0];
            // A user missing from the map gets a placeholder model holding only the id, because
            // the Hashtable indexer returns null for a missing key. Bindings and handlers
            // therefore never see null, but CompanyId stays unset for the query below.
            mUserInfo = UsersInfoMap.Instance().usersInfoMap[userId] as UserInfoModel ?? new UserInfoModel { UserId = userId };
            DataContext = mUserInfo;
            // The chat button is collapsed when ExistGroupInUser returns true for this id, and
            // visible otherwise.
            _ChatButton.Visibility = ApplicationCommonData.data.GroupCompany.ExistGroupInUser(userId) ? Visibility.Collapsed : Visibility.Visible;

            // 프로필 표시 항목 설정에서 이 사용자의 회사에 고른 항목 (로컬 DB 의 사용자 값)
            OrganizationSqliteTask task = new OrganizationSqliteTask();
            task.delegateTaskComplete += (obj) =>
            {
                SqliteResultTO resultTO = obj as SqliteResultTO;
                // Only a SUCCESS result replaces the item list; on any other code the list keeps
                // its previous source.
                if (resultTO.code.Equals(GOExCode.SUCCESS))
                    _ProfileItems.ItemsSource = (System.Collections.IEnumerable)resultTO.obj;
            };
            task.SelectProfileItems(userId, mUserInfo.CompanyId);
            base.OnBaseWindowParams(args);
        }

        protected override void SetOnTitleLeft(ContentPresenter presenter)
        {
            // Falls back to an empty title if called before the parameters arrive.
            SetTitleText(mUserInfo == null ? "" : mUserInfo.Name, presenter);
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            initializeBaseWindow();
            DisableMaximizeButton();
            SetParentWindowCenterPosition();
            this.Icon = ImageUtil.IconToBitmapFram(Properties.Resources.icon32, 0);
        }

        // 프로필 사진 크게 보기 (PersonImageConvert 가 받아 둔 썸네일 파일)
        private void _PhotoImage_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // With no thumbnail there is nothing to enlarge, so the click is ignored.
            if (StringUtil.isEmpty(mUserInfo.Thumbnail))
            {
                return;
            }
            ImageViewerItem item = new ImageViewerItem();
            item.attId = StringUtil.getFileNameExtractFromUrl(mUserInfo.Thumbnail);
            item.attName = mUserInfo.Name;
            // The unique name joins this window's type name and the user id, so each user maps to
            // one viewer name.
            new ImageViewerWindowManager().ShowImageViewerWindowByUniqueName(this, item, GetType().ToString() + mUserInfo.UserId);
        }

        private void _ChatButton_Click(object sender, RoutedEventArgs e)
        {
            ChatWindowArg args = new ChatWindowArg();
            // The chat window is parented to this window's owner, not to this profile window.
            args.parent = Owner;
            args.openType = ChatWindow.ChatWindowOpenType.USER;
            args.chatType = ChatType.single;
            args.chatSeq = mUserInfo.UserId;
            args.name = mUserInfo.Name;
            args.jobTitle = mUserInfo.Position;
            args.thumbNailPath = mUserInfo.Thumbnail;
            args.userId = ApplicationCommonData.data.My.UserId;
            // The unique name is built from chat type, partner id and own id, so the same
            // one-to-one conversation always gives the same name.
            ShowActiveSingleWindow(typeof(ChatWindow), ChatWindowManager.GetChatWindowUniqueName(args.chatType, args.chatSeq, args.userId), args);
        }
    }
}
