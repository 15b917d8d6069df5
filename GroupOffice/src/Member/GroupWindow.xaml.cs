/*
 * Dialog for choosing the members of a group chat from the organization tree or a name search. The
 * chosen people are kept in the data context's SelectedGroupCollection. Members passed in at
 * construction are marked as existing and cannot be removed. The tree loads asynchronously on
 * Loaded, and search results replace the tree's source until the search box is emptied.
 */
using GroupOffice.Common;
using GroupOffice.Common.BaseWindow;
using GroupOffice.Common.Sqlite;
using GroupOffice.Config;
using GroupOffice.Member.Model;
using GroupOffice.Organization.Data;
using GroupOffice.Organization.Model;
using GroupOffice.Util;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace GroupOffice.Member
{
    /// <summary>
    /// 그룹 대화 멤버 선택 (조직도 / 이름 검색). currentMembers 는 이미 대화 중인 멤버로 뺄 수 없다.
    /// </summary>
    public partial class GroupWindow : BaseWindow
    {
        public GroupWindowDataContext mDataCtx = new GroupWindowDataContext();

        private CompositeCollection _OrganizationDataSource = new CompositeCollection();

        public GroupWindow(List<GroupViewModel> currentMembers)
        {
            InitializeComponent();
            if (currentMembers != null)
            {
                foreach (GroupViewModel member in currentMembers)
                {
                    // Flags the member as already in the conversation, so a double-click in the
                    // selected list cannot remove it.
                    member.isConCreate = true;
                    // Builds the display text from name and position, joined by a space, when none
                    // was given.
                    if (member.NameTitle == null && member.UserInfo != null)
                        member.NameTitle = member.UserInfo.Name + " " + member.UserInfo.Position;
                    mDataCtx.SelectedGroupCollection.Add(member);
                }
            }
            DataContext = mDataCtx;
        }

        protected override void SetOnTitleLeft(ContentPresenter presenter)
        {
            SetTitleText(Properties.Resources.LAB_GROUPCHAT, presenter);
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            initializeBaseWindow();
            DisableMaximizeButton();
            SetParentWindowCenterPosition();
            this.Icon = ImageUtil.IconToBitmapFram(Properties.Resources.icon32, 0);
            _SearchTextBox.HintText = Properties.Resources.LAB_GROUP_MEMBERSEARCH;
            // The shared collection is bound first and filled later, when the sqlite task
            // completes and ShowResult runs.
            _OrganizationTree.ItemsSource = _OrganizationDataSource;

            OrganizationSqliteTask task = new OrganizationSqliteTask();
            // A null filter selects the full organization, which becomes one expanded category in
            // _OrganizationDataSource.
            task.delegateTaskComplete += (obj) => ShowResult(obj as SqliteResultTO, Properties.Resources.LAB_ORGANIZATION, _OrganizationDataSource);
            task.SelectOrganization(null);
        }

        private void ShowResult(SqliteResultTO resultTO, string categoryName, CompositeCollection target)
        {
            // On failure a message box is shown and the tree is left unchanged.
            if (!resultTO.code.Equals(GOExCode.SUCCESS))
            {
                GOMsgBox.Show(resultTO, this);
                return;
            }
            OrgaCategoryViewModel category = new OrgaCategoryViewModel();
            category.CategoryName = categoryName;
            category.Children = ((OrganizationModel)resultTO.obj).Children;
            category.IsExpanded = true;
            // The target is cleared before adding, so a reload keeps just one category; search
            // passes a fresh collection, so the full tree stays intact for restoring.
            target.Clear();
            target.Add(category);
            _OrganizationTree.ItemsSource = target;
        }

        private void _SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            string searchText = _SearchTextBox.Text;
            // Empty or whitespace-only text restores the full organization tree without running a
            // search.
            if (searchText.Trim().Length == 0)
            {
                _OrganizationTree.ItemsSource = _OrganizationDataSource;
                return;
            }
            OrganizationSqliteTask task = new OrganizationSqliteTask();
            task.delegateTaskComplete += (obj) =>
            {
                // Results are shown only if the box still holds the same text, so a slow reply to
                // an earlier keystroke cannot overwrite a newer search.
                if (searchText.Equals(_SearchTextBox.Text))
                    ShowResult(obj as SqliteResultTO, Properties.Resources.LAB_SEARCH_RESULT, new CompositeCollection());
            };
            task.SearchOrganization(searchText);
        }

        private void AddMember_Click(object sender, RoutedEventArgs e)
        {
            OrgaPersonViewModel person = _OrganizationTree.SelectedItem as OrgaPersonViewModel;
            // Ignored when nothing is selected, when the selection is not a person node, or when
            // the selection is the current user.
            if (person == null || person.UserInfo.UserId.Equals(ApplicationCommonData.data.My.UserId))
                return;
            // Duplicates are checked by user id against every chosen member; a match shows an
            // alert and adds nothing.
            foreach (GroupViewModel item in mDataCtx.SelectedGroupCollection)
            {
                if (item.UserInfo != null && person.UserInfo.UserId.Equals(item.UserInfo.UserId))
                {
                    GOMsgBox.Show(Properties.Resources.ALERT_EXIST_MEMBER, this);
                    return;
                }
            }
            GroupViewModel member = new GroupViewModel();
            member.UserInfo = person.UserInfo;
            member.NameTitle = person.UserInfo.Name + " " + person.UserInfo.Position;
            mDataCtx.SelectedGroupCollection.Add(member);
        }

        private void _SelectedList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            GroupViewModel member = _SelectedList.SelectedItem as GroupViewModel;
            // Only members added in this dialog can be removed; members passed in at construction
            // stay in the list.
            if (member != null && !member.isConCreate)
                mDataCtx.SelectedGroupCollection.Remove(member);
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window that was opened with ShowDialog and hands the
            // choice back to the caller.
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
