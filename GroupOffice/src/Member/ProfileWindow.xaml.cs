/*
 * Profile window for either a list of people (GROUP) or one department (DEPARTMENT), chosen by
 * which constructor runs. The group constructor shows a member count and the list of people. The
 * department constructor shows the name and email and hides the list and the chat button. The chat
 * button turns the people into a chat member model for a new chat window. The AlimTalk button
 * hands a write window either the department, with the include-subdepartments choice, or the
 * people.
 */
using GroupOffice.AlimTalk;
using GroupOffice.Chat;
using GroupOffice.Chat.Model;
using GroupOffice.Common;
using GroupOffice.Common.BaseWindow;
using GroupOffice.Organization.Model;
using GroupOffice.Util;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace GroupOffice.Member
{
    /// <summary>
    /// 여러 사용자(GROUP) 또는 부서(DEPARTMENT) 프로필: 그룹 대화, 알림톡 보내기
    /// </summary>
    public partial class ProfileWindow : BaseWindow
    {
        public enum ProfileWindowOpenType
        {
            GROUP,
            DEPARTMENT
        }

        /// <summary>
        /// Drives the title text and which model the AlimTalk button passes on.
        /// </summary>
        private ProfileWindowOpenType mOpenType;
        /// <summary>
        /// Set only by the group constructor and null in department mode.
        /// </summary>
        private List<OrgaPersonViewModel> mPersons;
        private OrgaDepartmentViewModel mDepartment;

        public ProfileWindow(List<OrgaPersonViewModel> persons, ProfileWindowOpenType openType)
        {
            InitializeComponent();
            mOpenType = openType;
            // Copies the caller's list, so later adds or removes on it do not change the shown
            // members.
            mPersons = new List<OrgaPersonViewModel>(persons);
            // The member count is formatted into the LAB_RECENT_MEMBERCOUNT resource text.
            _NameText.Text = string.Format(Properties.Resources.LAB_RECENT_MEMBERCOUNT, mPersons.Count);
            _MemberList.ItemsSource = mPersons;
            // The include-subdepartments option is only used for departments.
            _SubIncludeCheck.Visibility = Visibility.Collapsed;
        }

        public ProfileWindow(OrgaDepartmentViewModel department, ProfileWindowOpenType openType)
        {
            InitializeComponent();
            mOpenType = openType;
            mDepartment = department;
            _NameText.Text = department.DepartmentName;
            _EmailText.Text = department.DeptEmail;
            _MemberList.Visibility = Visibility.Collapsed;
            // Chat reads mPersons, which this constructor never sets, so the button is hidden.
            _ChatButton.Visibility = Visibility.Collapsed;
        }

        protected override void SetOnTitleLeft(ContentPresenter presenter)
        {
            // GROUP gets the group chat label and DEPARTMENT gets the organization label.
            SetTitleText(mOpenType == ProfileWindowOpenType.GROUP ? Properties.Resources.LAB_GROUPCHAT : Properties.Resources.LAB_ORGANIZATION, presenter);
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            initializeBaseWindow();
            DisableMaximizeButton();
            SetParentWindowCenterPosition();
            this.Icon = ImageUtil.IconToBitmapFram(Properties.Resources.icon32, 0);
        }

        private void _ChatButton_Click(object sender, RoutedEventArgs e)
        {
            ChatMemberModel memberModel = new ChatMemberModel();
            // Each person's thumbnail, name, id and position become one chat member item, in list
            // order.
            foreach (OrgaPersonViewModel person in mPersons)
            {
                ChatMemberModelItem memberItem = new ChatMemberModelItem();
                memberItem.memberImage = person.UserInfo.Thumbnail;
                memberItem.memberName = person.UserInfo.Name;
                memberItem.memberSeq = person.UserInfo.UserId;
                memberItem.jobTitle = person.UserInfo.Position;
                memberModel.items.Add(memberItem);
            }
            ChatNewWindowArg args = new ChatNewWindowArg();
            args.parent = Owner;
            args.members = memberModel;
            // A null unique name is passed for this new group chat.
            ShowActiveSingleWindow(typeof(ChatWindow), null, args);
        }

        private void _AlimTalkButton_Click(object sender, RoutedEventArgs e)
        {
            AlimTalkWriteWindow writeWindow = new AlimTalkWriteWindow(this);
            // IsChecked is a nullable bool, so only an explicit check includes subdepartments.
            if (mOpenType == ProfileWindowOpenType.DEPARTMENT)
                writeWindow.AddCircleFromModel(mDepartment, _SubIncludeCheck.IsChecked == true);
            else
                writeWindow.AddCircleFromModel(mPersons);
            writeWindow.Show();
        }
    }
}
