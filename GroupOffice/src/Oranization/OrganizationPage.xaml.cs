/*
 * Builds and drives an organization tree page: a favorites category and, when the group company
 * uses organization by companies, a company organization category are both held in one
 * CompositeCollection bound to the tree. Loading is chained, because the favorites query's
 * completion handler binds the tree and only then starts the organization query, which appends its
 * category after favorites. Favorites are changed in several steps: an icon click checks the
 * user's company, sends a server command, updates the local SQLite store and raises a member
 * event, and that event comes back through MemberEventNotify to edit the tree. Mouse and keyboard
 * handlers keep a single highlighted item, a Ctrl or Shift multi-selection in mMultiSelectedUser,
 * and forward drag gestures to OrgDragNDrop. Search text is debounced by a 500 ms timer, and while
 * a search is active the tree's ItemsSource is switched to a separate search collection.
 */
using GroupOffice.Common;
using GroupOffice.Config;
using GroupOffice.Member;
using GroupOffice.Member.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using GroupOffice.Organization;
using GroupOffice.Organization.Data;
using GroupOffice.Organization.Model;
using GroupOffice.Organization.Worker;
using GroupOffice.Organization.TransObject;
using GroupOffice.Organization.Component;
using GroupOffice.Common.Sqlite;
using GroupOffice.Util;
using GroupOffice.Chat;
using GroupOffice.Chat.Model;

namespace GroupOffice.Oranization
{
    /// <summary>
    /// OrganizationPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class OrganizationPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// Root collection for the normal tree view. Favorites go first, added first at load or
        /// inserted at index 0 later, and the organization category follows. The favorites category
        /// is found again only by comparing CategoryName with LAB_FAVORITE, so that label is the
        /// key for every favorites lookup in this page.
        /// </summary>
        private CompositeCollection _OrganizationDataSource = new CompositeCollection();
        /// <summary>
        /// Root for search results. It stays null until the first non-empty search result arrives
        /// and is then reused and cleared for each search. It holds one category at index 0, which
        /// the Shift range selection for search items reads.
        /// </summary>
        private CompositeCollection _SearchDataSource;
        /// <summary>
        /// Department id passed to SelectOrganization on the first load and on every refresh.
        /// </summary>
        private string firstDeptId = null;
        /// <summary>
        /// Owner window handed to chat windows as args.parent.
        /// </summary>
        private System.Windows.Window mParent;

        /// <summary>
        /// Receives the tree's left-button down, left-button up and mouse-move events before this
        /// page applies its own selection logic.
        /// </summary>
        private OrgDragNDrop dragNDropComponent;

        /// <summary>
        /// True between a LeftCtrl KeyDown and KeyUp on the page. It is also reset when the page
        /// loses keyboard focus, so a key released elsewhere does not leave it stuck. Right Ctrl is
        /// not tracked.
        /// </summary>
        private bool isCtrKeyPress = false;
        /// <summary>
        /// Anchor for Shift range selection. It is set on a plain click, without Shift, of an
        /// organization or search person. Favorite entries never become the anchor.
        /// </summary>
        private OrgaPersonViewModel currentClickOrgaPersonViewModel = null;
        /// <summary>
        /// The last item given IsSelected, kept so that a new plain click can switch the previous
        /// highlight off and leave only one highlighted item.
        /// </summary>
        private TreeViewItemViewModel mPreSelectedItem = null;
        /// <summary>
        /// Makes SelectedItemChanged scroll an item into view only once, on the first time it fires
        /// from a TreeViewItem.
        /// </summary>
        private bool isLoadingFirst = true;

        /// <summary>
        /// Current multi-selection. Every entry added here also has IsMultiSelected set to true,
        /// and RemoveMultiSelected and ClearMultiSelected reset that flag when entries leave.
        /// </summary>
        public OrgSelectUser mMultiSelectedUser = new OrgSelectUser();

        /// <summary>
        /// Latest search box text. SearchMember reads it when the timer fires to run the query, and
        /// again when the result arrives to decide whether the search was cleared in the meantime.
        /// </summary>
        private string searchText;

        /// <summary>
        /// Debounce timer, created on the first non-empty keystroke and restarted on each later
        /// one.
        /// </summary>
        private DispatcherTimer searchTimer;

        public OrganizationPage(System.Windows.Window parent, String firstDeptId)
        {
            InitializeComponent();

            this.firstDeptId = firstDeptId;

            // The singleton keeps this page's handler, so favorite add and delete events from
            // anywhere reach MemberEventNotify for as long as the subscription exists.
            MemberEventHandler.Instance().Notify += MemberEventNotify;

            //드래그 앤 드랍 컴포넌트
            dragNDropComponent = new OrgDragNDrop(this);
            // Starts the asynchronous chain: the favorites query, then the tree binding, then the
            // organization query.
            InitializeFavoriteList();

            // The hint text tells the user whether group companies are included in a search,
            // matching whether the organization category is loaded at all.
            if(ApplicationCommonData.data.GroupCompany.isUesOrgByCompanies())
            {
                _SearchTextBox.HintText = Properties.Resources.LAB_GROUP_MEMBERSEARCH;
            } else
            {
                _SearchTextBox.HintText = Properties.Resources.LAB_GROUP_MEMBERSEARCH_EXCLUDE_GROUP;
            }

            mParent = parent;
        }

        /// <summary>
        /// Public reload entry. It rebuilds both categories into the same bound collection through
        /// refreshFavoriteList and refreshOrganization.
        /// </summary>
        public void refreshData()
        {
            refreshFavoriteList();
        }

        /// <summary>
        /// The favorites category is added only when the query returns children, so an account with
        /// no favorites starts without one, and GetFavCategoryFromOrgTree then returns null until
        /// AddToOrgTreeFavoriteUser creates it. On a failed query a message box is shown and
        /// neither the tree binding nor the organization load happens.
        /// </summary>
        private void InitializeFavoriteList()
        {
            //즐겨찾기
            OrganizationSqliteTask favoritesTask = new OrganizationSqliteTask();
            favoritesTask.delegateTaskComplete += (obj) =>
            {
                SqliteResultTO resultTO = obj as SqliteResultTO;
                if (resultTO.code.Equals(GOExCode.SUCCESS) == true)
                {
                    OrganizationModel model = resultTO.obj as OrganizationModel;
                    if (model.Children.Count > 0)
                    {
                        OrgaCategoryViewModel categoryViewModel = new OrgaCategoryViewModel();
                        categoryViewModel.CategoryName = Properties.Resources.LAB_FAVORITE; //"즐겨찾기";
                        categoryViewModel.IsExpanded = true;
                        categoryViewModel.Children = model.Children;
                        this._OrganizationDataSource.Add(categoryViewModel);
                    }
                    // WPF refuses to set ItemsSource while the Items collection still holds items,
                    // so the Items collection is emptied first.
                    this._OrganizationTree.Items.Clear();
                    this._OrganizationTree.ItemsSource = _OrganizationDataSource;

                    // Started from inside the favorites handler so the organization category is
                    // appended after favorites and the tree is already bound when it arrives.
                    InitializeOrganization();
                }
                else
                {
                    GOMsgBox.Show(resultTO, null);
                }
            };
            favoritesTask.SelectFavorite();
        }

        private void InitializeOrganization()
        {
            // Without organization by companies, the tree shows only favorites, and searching is
            // the way to reach other members.
            if (ApplicationCommonData.data.GroupCompany.isUesOrgByCompanies() == false)
            {
                return;
            }

            OrganizationSqliteTask organizationTask = new OrganizationSqliteTask();
            organizationTask.delegateTaskComplete += (obj) =>
            {
                SqliteResultTO resultTO = obj as SqliteResultTO;
                if (resultTO.code.Equals(GOExCode.SUCCESS) == true)
                {
                    OrganizationModel model = resultTO.obj as OrganizationModel;
                    //회사 조직
                    OrgaCategoryViewModel organizationCategoryViewModel = new OrgaCategoryViewModel();
                    organizationCategoryViewModel.CategoryName = Properties.Resources.LAB_ORGANIZATION;
                    organizationCategoryViewModel.Children = model.Children;
                    organizationCategoryViewModel.IsExpanded = true;
                    this._OrganizationDataSource.Add(organizationCategoryViewModel);
                }
                else
                {
                    GOMsgBox.Show(resultTO, null);
                }
            };
            organizationTask.SelectOrganization(firstDeptId);
	    }

        /// <summary>
        /// Only the first call whose sender is a TreeViewItem brings that item into view. Later
        /// selection changes do nothing here because isLoadingFirst is then false.
        /// </summary>
        public void _OrganizationTree_SelectedItemChanged(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender.GetType() == typeof(System.Windows.Controls.TreeViewItem) && isLoadingFirst == true)
            {
                System.Windows.Controls.TreeViewItem item = (System.Windows.Controls.TreeViewItem)sender;
                item.BringIntoView();
                isLoadingFirst = false;
            }
        }

        /// <summary>
        /// The data source is cleared only after a successful favorites query, so a failure leaves
        /// the old tree in place. The same collection instance stays bound, so no ItemsSource
        /// reassignment is needed, unlike the first load.
        /// </summary>
        private void refreshFavoriteList()
        {
            OrganizationSqliteTask favoritesTask = new OrganizationSqliteTask();
            favoritesTask.delegateTaskComplete += (obj) =>
            {
                SqliteResultTO resultTO = obj as SqliteResultTO;
                if (resultTO.code.Equals(GOExCode.SUCCESS) == true)
                {
                    this._OrganizationDataSource.Clear();
                    OrganizationModel model = resultTO.obj as OrganizationModel;
                    if (model.Children.Count > 0)
                    {
                        OrgaCategoryViewModel categoryViewModel = new OrgaCategoryViewModel();
                        categoryViewModel.CategoryName = Properties.Resources.LAB_FAVORITE; //"즐겨찾기";
                        categoryViewModel.IsExpanded = true;
                        categoryViewModel.Children = model.Children;
                        this._OrganizationDataSource.Add(categoryViewModel);
                    }

                    // Chained so the organization category is appended after favorites again.
                    this.refreshOrganization();
                }
                else
                {
                    GOMsgBox.Show(resultTO, null);
                }
            };
            favoritesTask.SelectFavorite();
        }

        private void refreshOrganization()
        {
            OrganizationSqliteTask organizationTask = new OrganizationSqliteTask();
            // The handler is attached in every case, but the query runs only when organization by
            // companies is enabled. Otherwise the handler is never called and the refreshed tree
            // holds favorites alone.
            organizationTask.delegateTaskComplete += (obj) =>
            {
                SqliteResultTO resultTO = obj as SqliteResultTO;
                if (resultTO.code.Equals(GOExCode.SUCCESS) == true)
                {
                    OrganizationModel model = resultTO.obj as OrganizationModel;
                    //회사 조직
                    OrgaCategoryViewModel organizationCategoryViewModel = new OrgaCategoryViewModel();
                    organizationCategoryViewModel.CategoryName = Properties.Resources.LAB_ORGANIZATION;
                    organizationCategoryViewModel.Children = model.Children;
                    organizationCategoryViewModel.IsExpanded = true;
                    this._OrganizationDataSource.Add(organizationCategoryViewModel);

                    // Forces the tree to redraw after the collection was cleared and rebuilt.
                    _OrganizationTree.Items.Refresh();
                }
                else
                {
                    GOMsgBox.Show(resultTO, null);
                }

            };

            if(ApplicationCommonData.data.GroupCompany.isUesOrgByCompanies())
            {
                organizationTask.SelectOrganization(firstDeptId);
            }
	    }

        /// <summary>
        /// member eventnitify
        /// </summary>
        /// <param name="messageType"></param>
        /// <param name="obj"></param>
        private void MemberEventNotify(MemberEventMessageType messageType, object obj)
        {
            switch (messageType)
            {
                case MemberEventMessageType.ADD_FAV_MEM:
                    {
                        if (obj.GetType() == typeof(String))
                        {
                            // Adds the user to the favorites category in sorted position. The tree
                            // edit happens here, not in AddFavoriteUser, which only raises the
                            // event.
                            this.AddToOrgTreeFavoriteUser(obj as String);
                        }
                    }
                    break;
                case MemberEventMessageType.DEL_FAV_MEM:
                    {
                        if (obj.GetType() == typeof(String))
                        {
                            String userId = obj as String;
                            // Marks the cached user as no longer a favorite.
                            // faviroateIcon_MouseLeftButtonDown reads this flag on the next click
                            // to choose between adding and deleting.
                            UserInfoModel userInfo = (UserInfoModel) UsersInfoMap.Instance().usersInfoMap[userId];
                            userInfo.FavoriteFlag = Define.FavoriteStatusType.Off;
                            // The favorites category has two shapes: OrgaFavViewModel entries held
                            // directly (a single company), or OrgCompanyViewModel groups each
                            // holding OrgaFavViewModel entries (several companies). The loop
                            // searches both.
                            OrgaCategoryViewModel favCategory = GetFavCategoryFromOrgTree();
                            for (int i = 0; i < favCategory.Children.Count; i++)
                            {
                                if (favCategory.Children[i].GetType() == typeof(OrgaFavViewModel))
                                {
                                    if(((OrgaFavViewModel)favCategory.Children[i]).UserInfo.UserId.Equals(userId) == true)
                                    {
                                        // Stops at the first match, since a user is inserted into
                                        // favorites at most once.
                                        favCategory.Children.RemoveAt(i);
                                        break;
                                    }
                                }
                                else if (favCategory.Children[i].GetType() == typeof(OrgCompanyViewModel))
                                {
                                    OrgCompanyViewModel favCompanyView = (OrgCompanyViewModel) favCategory.Children[i];
                                    for(int j = 0; j < favCompanyView.Children.Count; j++)
                                    {
                                        if(((OrgaFavViewModel)favCompanyView.Children[j]).UserInfo.UserId.Equals(userId) == true)
                                        {
                                            favCompanyView.Children.RemoveAt(j);
                                            // When removing the user leaves its company group
                                            // empty, the group itself is removed from the category
                                            // so no empty company header remains.
                                            if (favCompanyView.Children.Count <= 0)
                                            {
                                                favCategory.Children.RemoveAt(i);
                                            }
                                            break;
                                        }
                                    }
                                }
                            }

                            // When no favorite is left at all, the whole favorites category is
                            // removed from the tree.
                            RemoveEmptyFavoriteCategory();

                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Organization TreeView에 즐겨찾기 사용자 추가
        /// </summary>
        /// <param name="userId"></param>
        private void AddToOrgTreeFavoriteUser(String userId)
        {
            UserInfoModel userInfo = (UserInfoModel) UsersInfoMap.Instance().usersInfoMap[userId];
            userInfo.FavoriteFlag = Define.FavoriteStatusType.On;
            OrgaFavViewModel favViewModel = new OrgaFavViewModel();
            favViewModel.UserInfo = userInfo;
            OrgaCategoryViewModel favCategory = GetFavCategoryFromOrgTree();
            if (favCategory != null)
            {
                // This check runs before either layout is chosen. InsertFavDeptMember repeats a
                // duplicate check inside the company group.
                bool isExistUser = ExistUserInCategoryViewModel(favCategory, favViewModel.UserInfo.UserId);
                if (isExistUser == false)
                {
                    // Exactly one valid company selects the flat layout. Any other count nests
                    // favorites under company groups.
                    if (ApplicationCommonData.data.GroupCompany.GetValidCompaniesCount() == 1)
                    {
                        InsertFavCategoryMemberSingleCompany(favCategory, favViewModel);
                    }
                    else
                    {
                        OrgCompanyViewModel favCompanyView = GetCompanyViewModelFromFavCategory(favCategory, favViewModel.UserInfo.CompanyId);
                        // Depth 1 marks the entry as one level below its company group.
                        favViewModel.depth = 1;
                        if (favCompanyView != null)
                        {
                            InsertFavDeptMember(favCompanyView, favViewModel);
                        }
                        else
                        {
                            OrgCompanyViewModel tempOrgCompanyViewModel = new OrgCompanyViewModel();
                            // The group's DeptId is set to the company id, which
                            // GetCompanyViewModelFromFavCategory later matches against
                            // UserInfo.CompanyId.
                            tempOrgCompanyViewModel.DeptId = favViewModel.UserInfo.CompanyId;
                            tempOrgCompanyViewModel.DepartmentName = ApplicationCommonData.data.GroupCompany.GetCompanyInfo(favViewModel.UserInfo.CompanyId).CompanyName;
                            InsertFavDeptMember(tempOrgCompanyViewModel, favViewModel);
                            // A newly created company group is appended at the end of the
                            // category, not sorted by company name.
                            favCategory.Children.Add(tempOrgCompanyViewModel);
                        }
                    }
                }
            }
            else
            {
                OrgaCategoryViewModel newOCVM = new OrgaCategoryViewModel();
                newOCVM.CategoryName = Properties.Resources.LAB_FAVORITE; //"즐겨찾기";
                if (ApplicationCommonData.data.GroupCompany.GetValidCompaniesCount() == 1)
                {
                    newOCVM.Children.Insert(0, favViewModel);
                    newOCVM.IsExpanded = true;
                    // Inserted at index 0 so the new favorites category appears before the
                    // organization category.
                    this._OrganizationDataSource.Insert(0, newOCVM);
                }
                else
                {
                    OrgCompanyViewModel tempOrgCompanyViewModel = new OrgCompanyViewModel();
                    favViewModel.depth = 1;
                    tempOrgCompanyViewModel.DeptId = favViewModel.UserInfo.CompanyId;
                    tempOrgCompanyViewModel.DepartmentName = ApplicationCommonData.data.GroupCompany.GetCompanyInfo(favViewModel.UserInfo.CompanyId).CompanyName;
                    InsertFavDeptMember(tempOrgCompanyViewModel, favViewModel);
                    newOCVM.Children.Insert(0, tempOrgCompanyViewModel);
                    newOCVM.IsExpanded = true;
                    this._OrganizationDataSource.Insert(0, newOCVM);
                }
            }
        }

        /// <summary>
        /// 즐겨찾기 OrgCompanyViewModel 가져오기
        /// </summary>
        /// <param name="ocvm">조직도에서 즐겨찾기 이름의 OrgaCategoryViewModel 가져오기 GetFavCategoryFromOrgTree()</param>
        /// <param name="companyid">추가할 사용자가 속해 있는 회사의 ID</param>
        /// <returns></returns>
        private OrgCompanyViewModel GetCompanyViewModelFromFavCategory(OrgaCategoryViewModel ocvm, String companyid)
        {
            OrgCompanyViewModel favCompanyView = null;
            for (int i = 0; i < ocvm.Children.Count; i++)
            {
                if(ocvm.Children[i].GetType() == typeof(OrgCompanyViewModel))
                {
                    if(((OrgCompanyViewModel)ocvm.Children[i]).DeptId.Equals(companyid) == true)
                    {
                        favCompanyView = (OrgCompanyViewModel)ocvm.Children[i];
                        break;
                    }
                }
            }

            return favCompanyView;
        }

        /// <summary>
        /// Works in two passes. The first pass marks a duplicate when any OrgaFavViewModel child
        /// has the same user id, and a duplicate is not inserted. The second pass places the new
        /// entry after the leading run of children whose Name sorts before it, using
        /// culture-sensitive String.CompareTo. Example: the children Kim, Lee, Park and a new entry
        /// Lim give index 1 after Kim, index 2 after Lee, then a break at Park, so Lim is inserted
        /// at 2. Children of other types are skipped without changing the index.
        /// </summary>
        private void InsertFavDeptMember(OrgaDepartmentViewModel favoriteDeptViewModel, OrgaFavViewModel ofvm)
        {
            int index = 0;
            bool isExistValue = false;
            for (int i = 0; i < favoriteDeptViewModel.Children.Count; i++)
            {
                if (favoriteDeptViewModel.Children[i].GetType() == typeof(OrgaFavViewModel))
                {
                    OrgaFavViewModel tempViewModel = favoriteDeptViewModel.Children[i] as OrgaFavViewModel;
                    if (tempViewModel.UserInfo.UserId.Equals(ofvm.UserInfo.UserId))
                    {
                        isExistValue = true;
                    }
                }
            }

            if (isExistValue == false)
            {
                for (int i = 0; i < favoriteDeptViewModel.Children.Count; i++)
                {
                    if (favoriteDeptViewModel.Children[i].GetType() == typeof(OrgaFavViewModel))
                    {
                        OrgaFavViewModel tempViewModel = favoriteDeptViewModel.Children[i] as OrgaFavViewModel;
                        int nameResult = tempViewModel.UserInfo.Name.CompareTo(ofvm.UserInfo.Name);
                        if (nameResult < 0)
                        {
                            index = i + 1;
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                // An index of 0 (an empty group, or a first name not sorting before the new one)
                // puts the entry first.
                favoriteDeptViewModel.Children.Insert(index, ofvm);
            }
        }

        /// <summary>
        /// Same name ordering as InsertFavDeptMember, but with no duplicate check, because the only
        /// caller has already checked with ExistUserInCategoryViewModel. An equal name gives
        /// CompareTo 0 and breaks the loop, so the new entry goes before the existing one.
        /// </summary>
        private void InsertFavCategoryMemberSingleCompany(OrgaCategoryViewModel favoriteCategoryViewModel, OrgaFavViewModel ofvm)
        {
            int index = 0;
            for (int i = 0; i < favoriteCategoryViewModel.Children.Count; i++)
            {
                if (favoriteCategoryViewModel.Children[i].GetType() == typeof(OrgaFavViewModel))
                {
                    OrgaFavViewModel tempViewModel = favoriteCategoryViewModel.Children[i] as OrgaFavViewModel;
                    int nameResult = tempViewModel.UserInfo.Name.CompareTo(ofvm.UserInfo.Name);
                    if (nameResult < 0)
                    {
                        index = i + 1;
                        continue;
                    } else
                    {
                        break;
                    }
                }
            }

            favoriteCategoryViewModel.Children.Insert(index, ofvm);
        }

        /// <summary>
        /// 사용자가 즐겨찾기 처리 된 사용자인지 확인 한다.
        /// </summary>
        /// <param name="ocvm"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        private bool ExistUserInCategoryViewModel(OrgaCategoryViewModel ocvm, string userid)
        {
            bool existFlag = false;
            for (int i = 0; i < ocvm.Children.Count; i++)
            {
                if (ocvm.Children[i].GetType() == typeof(OrgaFavViewModel))
                {
                    if(((OrgaFavViewModel)ocvm.Children[i]).UserInfo.UserId.Equals(userid) == true)
                    {
                        existFlag = true;
                        break;
                    }
                }
                else if (ocvm.Children[i].GetType() == typeof(OrgaDepartmentViewModel))
                {
                    OrgaDepartmentViewModel OrgDeptVM = (OrgaDepartmentViewModel) ocvm.Children[i];
                    for(int j = 0; j < OrgDeptVM.Children.Count; j++)
                    {
                        // The children of a department group are cast to OrgaFavViewModel without
                        // a type check, so those groups are expected to hold only favorite
                        // entries.
                        if(((OrgaFavViewModel)OrgDeptVM.Children[j]).UserInfo.UserId.Equals(userid) == true)
                        {
                            existFlag = true;
                            break;
                        }
                    }
                }
            }

            return existFlag;
        }

        /// <summary>
        /// Organization TreeView에 있는 OrgaCategoryViewModel 중 즐겨찾기 이름인 것 가져오기
        /// </summary>
        /// <returns></returns>
        private OrgaCategoryViewModel GetFavCategoryFromOrgTree()
        {
            OrgaCategoryViewModel temp = null;
            for (int i = 0; i < _OrganizationDataSource.Count; i++)
            {
                if (_OrganizationDataSource[i].GetType() == typeof(OrgaCategoryViewModel))
                {
                    if (((OrgaCategoryViewModel)_OrganizationDataSource[i]).CategoryName.Equals(Properties.Resources.LAB_FAVORITE))
                    {
                        temp = ((OrgaCategoryViewModel)_OrganizationDataSource[i]);
                        break;
                    }
                }
            }

            return temp;
        }

        /// <summary>
        /// Organization TreeView에 즐겨찾기 이름의 OrgaCategoryViewModel 비어 있음이 있는지 체크 하고 제거 하기
        /// </summary>
        private void RemoveEmptyFavoriteCategory()
        {
            for (int i = 0; i < _OrganizationDataSource.Count; i++)
            {
                if (_OrganizationDataSource[i].GetType() == typeof(OrgaCategoryViewModel))
                {
                        if (((OrgaCategoryViewModel)_OrganizationDataSource[i]).CategoryName.Equals(Properties.Resources.LAB_FAVORITE)
                            && ((OrgaCategoryViewModel)_OrganizationDataSource[i]).Children.Count == 0)
                    {
                        _OrganizationDataSource.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        //Organization TreeView에 즐겨찾기 이름의 OrgaCategoryViewModel 비어 있음이 있는지 체크 하고 제거 하기
        private void DelFavoriteEmptyView()
        {
            for (int i = 0; i < _OrganizationDataSource.Count; i++)
            {
                if (_OrganizationDataSource[i].GetType() == typeof(OrgaCategoryViewModel))
                {
                    if (((OrgaCategoryViewModel)_OrganizationDataSource[i]).CategoryName.Equals(Properties.Resources.LAB_FAVORITE))
                    {
                        for (int j = 0; j < ((OrgaCategoryViewModel)_OrganizationDataSource[i]).Children.Count; j++)
                        {
                            if (((OrgaCategoryViewModel)_OrganizationDataSource[i]).Children[j].GetType() == typeof(CategoryEmptyViewModel))
                            {
                                ((OrgaCategoryViewModel)_OrganizationDataSource[i]).Children.RemoveAt(j);
                                return;
                            }
                        }
                    }
                }
            }
        }

        #region ### One to One Chat Event, Group Chat Event ###
        private void _GroupButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the button's context menu on a left click, because a WPF context menu
            // otherwise opens only on a right click.
            _GroupButton.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// The double-clicked TreeViewItem's Header is its view model, and OpenChatWindow decides
        /// whether it is a person.
        /// </summary>
        public void _OrganizationTree_MouseDoubleClick(object obj, System.Windows.Input.MouseButtonEventArgs arg)
        {
            System.Windows.Controls.TreeViewItem item = (TreeViewItem) obj;
            OpenChatWindow(item.Header);
        }

        /// <summary>
        /// Opens a one-to-one chat only for person, favorite or search-person headers and ignores
        /// any other item, including null. The header is read through OrgaPersonViewModel, which
        /// the favorite and search types are cast to elsewhere on this page as well.
        /// </summary>
        private void OpenChatWindow(object obj)
        {
            if (obj != null)
            {
                if (obj.GetType() == typeof(OrgaPersonViewModel) || obj.GetType() == typeof(OrgaFavViewModel) || obj.GetType() == typeof(SearchOrgaPersonViewModel))
                {
                    OrgaPersonViewModel opvm = obj as OrgaPersonViewModel;
                    ChatWindowArg args = new ChatWindowArg();
                    args.parent = mParent;
                    args.openType = ChatWindow.ChatWindowOpenType.USER;
                    args.chatType = Define.ChatType.single;
                    args.chatSeq = opvm.UserInfo.UserId;
                    args.name = opvm.UserInfo.Name;
                    args.jobTitle = opvm.UserInfo.Position;
                    args.thumbNailPath = opvm.UserInfo.Thumbnail;
                    args.userId = ApplicationCommonData.data.My.UserId;
            
                    // The window key is built from the chat type, the other user's id and the
                    // signed-in user's id, so the same conversation always produces the same key.
                    GroupOffice.Common.BaseWindow.BaseWindow.ShowActiveSingleWindow(typeof(ChatWindow), ChatWindowManager.GetChatWindowUniqueName(args.chatType, args.chatSeq, args.userId), args);
                }
            }
        }

        #endregion ### One to One Chat Event, Group Chat Event ###

        #region ### Drag Event, Selected Hightlight Event ###
        private void _OrganizationPage_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.LeftCtrl)
            {
                this.isCtrKeyPress = true;
            }
        }

        private void _OrganizationPage_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.LeftCtrl)
            {
                this.isCtrKeyPress = false;
            }
        }

        private void _OrganizationPage_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.isCtrKeyPress = false;
        }

        /// <summary>
        /// The drag component sees the press first. For person-like items, a plain click without
        /// Shift on a non-favorite sets the range anchor. With Ctrl held, the item is toggled in
        /// the multi-selection; otherwise the whole multi-selection is cleared. Shift then adds a
        /// range. The order matters: a Shift click without Ctrl first clears the set and then adds
        /// the range, so the range replaces the earlier selection.
        /// </summary>
        public void _OrganizationTree_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseEventArgs e)
        {
            dragNDropComponent.PreviewMouseLeftButtonDown(sender, e);

            TreeViewItem currentTVI = sender as TreeViewItem;
            if (currentTVI.Header.GetType() == typeof(OrgaPersonViewModel) || currentTVI.Header.GetType() == typeof(OrgaFavViewModel) || currentTVI.Header.GetType() == typeof(SearchOrgaPersonViewModel))
            {
                OrgaPersonViewModel opvm = (OrgaPersonViewModel)currentTVI.Header;
                //Shift Key Clicked PersonViewModel Set
                if (Keyboard.IsKeyDown(Key.LeftShift) == false && currentTVI.Header.GetType() != typeof(OrgaFavViewModel)) //Personviewmodel
                {
                    this.currentClickOrgaPersonViewModel = opvm;
                }
                

                if (this.isCtrKeyPress == true)
                {
                    if (opvm.IsMultiSelected == false)
                    {
                        opvm.IsMultiSelected = true;
                        this.mMultiSelectedUser.Add(opvm);

                    }
                    else
                    {
                        this.RemoveMultiSelected(opvm);
                    }
                }
                else
                {
                    this.ClearMultiSelected();
                }

                if (this.currentClickOrgaPersonViewModel != null)
                {
                    // A range in the organization tree needs the anchor and the clicked item to be
                    // exact OrgaPersonViewModel instances with the same parentDeptId. Items from
                    // different departments produce no range.
                    if (Keyboard.IsKeyDown(Key.LeftShift) == true && this.currentClickOrgaPersonViewModel.GetType() == typeof(OrgaPersonViewModel) && currentTVI.Header.GetType() == typeof(OrgaPersonViewModel))
                    {
                        OrgaPersonViewModel temp = (OrgaPersonViewModel)currentTVI.Header;
                        if (this.currentClickOrgaPersonViewModel.parentDeptId.Equals(temp.parentDeptId) == true)
                        {
                            // The parent container is found by id through the organization data,
                            // where the favorites category is skipped, and its runtime type
                            // decides which Children collection holds the range.
                            object group = this.findDeptInOrganizationDataSource(this._OrganizationDataSource, temp.parentDeptId);
                            if (group.GetType() == typeof(OrgaDepartmentViewModel))
                            {
                                OrgaDepartmentViewModel orvm = (OrgaDepartmentViewModel)group;
                                InsertShiftSelectedPerson(temp, orvm.Children);
                            }
                            else if (group.GetType() == typeof(OrgCompanyViewModel)) //For Favorite Category
                            {
                                OrgCompanyViewModel orvm = (OrgCompanyViewModel)group;
                                InsertShiftSelectedPerson(temp, orvm.Children);
                            }
                            else if (group.GetType() == typeof(OrgaCategoryViewModel)) //For Favorite Category
                            {
                                OrgaCategoryViewModel orvm = (OrgaCategoryViewModel)group;
                                InsertShiftSelectedPerson(temp, orvm.Children);
                            }
                        }
                    } else if(Keyboard.IsKeyDown(Key.LeftShift) == true && this.currentClickOrgaPersonViewModel.GetType() == typeof(SearchOrgaPersonViewModel)
                            && currentTVI.Header.GetType() == typeof(SearchOrgaPersonViewModel))
                    {
                        SearchOrgaPersonViewModel temp = (SearchOrgaPersonViewModel)currentTVI.Header;
                        if(_SearchDataSource[0] != null)
                        {
                            InsertShiftSelectedPerson(temp, ((OrgaCategoryViewModel)_SearchDataSource[0]).Children);
                        }
                    }
                }
            }
            

            // The single highlight also covers the self-info and department items. Under Ctrl the
            // highlight is left as it is so the multi-selection stays visible.
            if (currentTVI.Header.GetType() == typeof(OrgaPersonViewModel) || currentTVI.Header.GetType() == typeof(OrgaFavViewModel) || currentTVI.Header.GetType() == typeof(SearchOrgaPersonViewModel)
                || currentTVI.Header.GetType() == typeof(OrgaSelfInfoViewModel) || currentTVI.Header.GetType() == typeof(OrgaDepartmentViewModel))
            {
                TreeViewItemViewModel tempPersonItemViewModel = (TreeViewItemViewModel)currentTVI.Header;
                if (this.isCtrKeyPress == false)
                {
                    tempPersonItemViewModel.IsSelected = true;
                    if (mPreSelectedItem != null)
                    {
                        mPreSelectedItem.IsSelected = false;
                    }
                    mPreSelectedItem = tempPersonItemViewModel;
                }
            }
        }

        /// <summary>
        /// Walks childData in order. The first child matching either the anchor's or the clicked
        /// user's id opens the range, every later person-like child is added, and the second match
        /// is added and ends the method. isStartedPerson becomes true once the range is closed.
        /// Example: for children A, B, C, D with anchor B and clicked D, A is skipped, B opens the
        /// range and is added, C is added, and D is added before the return, which leaves B, C and
        /// D selected.
        /// </summary>
        private void InsertShiftSelectedPerson(OrgaPersonViewModel selectPersonViewModel, CompositeCollection childData)
        {
            bool isStartSelected = false;
            bool isStartedPerson = false;
            for(int i = 0; i < childData.Count; i++)
            {
                if (childData[i].GetType() == typeof(OrgaPersonViewModel))
                {
                    OrgaPersonViewModel tempPersonViewModel = (OrgaPersonViewModel)childData[i];
                    if(this.currentClickOrgaPersonViewModel.UserInfo.UserId.Equals(tempPersonViewModel.UserInfo.UserId) == true || 
                        selectPersonViewModel.UserInfo.UserId.Equals(tempPersonViewModel.UserInfo.UserId) == true)
                    {
                        if(isStartSelected == false)
                        {
                            isStartSelected = true;
                            // When the anchor and the clicked item are the same user, that one
                            // item is added and the range is closed at once. The following branch
                            // then returns, so exactly one item is selected.
                            if (this.currentClickOrgaPersonViewModel.UserInfo.UserId.Equals(selectPersonViewModel.UserInfo.UserId) == true)
                            {
                                tempPersonViewModel.IsMultiSelected = true;
                                this.mMultiSelectedUser.Add(tempPersonViewModel);
                                isStartedPerson = true;
                            }
                        }
                        else if(isStartSelected == true && isStartedPerson == false)
                        {
                            tempPersonViewModel.IsMultiSelected = true;
                            this.mMultiSelectedUser.Add(tempPersonViewModel);
                            isStartedPerson = true;
                        }
                    }

                    // Adds the item that just opened the range and every item after it. The item
                    // that closes the range was already added above and returns through the else
                    // branch.
                    if (isStartSelected == true && isStartedPerson == false)
                    {
                        tempPersonViewModel.IsMultiSelected = true;
                        this.mMultiSelectedUser.Add(tempPersonViewModel);
                    }
                    else if(isStartSelected == true)
                    {
                        if(isStartedPerson == true)
                        {
                            return;
                        } else
                        {
                            continue;
                        }
                        
                    }
                }
                else if (childData[i].GetType() == typeof(SearchOrgaPersonViewModel))
                {
                    SearchOrgaPersonViewModel tempPersonViewModel = (SearchOrgaPersonViewModel)childData[i];
                    if (this.currentClickOrgaPersonViewModel.UserInfo.UserId.Equals(tempPersonViewModel.UserInfo.UserId) == true ||
                        selectPersonViewModel.UserInfo.UserId.Equals(tempPersonViewModel.UserInfo.UserId) == true)
                    {
                        if (isStartSelected == false)
                        {
                            isStartSelected = true;
                            if (this.currentClickOrgaPersonViewModel.UserInfo.UserId.Equals(selectPersonViewModel.UserInfo.UserId) == true)
                            {
                                tempPersonViewModel.IsMultiSelected = true;
                                this.mMultiSelectedUser.Add(tempPersonViewModel);
                                isStartedPerson = true;
                            }
                        }
                        else if (isStartSelected == true && isStartedPerson == false)
                        {
                            tempPersonViewModel.IsMultiSelected = true;
                            this.mMultiSelectedUser.Add(tempPersonViewModel);
                            isStartedPerson = true;
                        }
                    }

                    if (isStartSelected == true && isStartedPerson == false)
                    {
                        tempPersonViewModel.IsMultiSelected = true;
                        this.mMultiSelectedUser.Add(tempPersonViewModel);
                    }
                    else if (isStartSelected == true)
                    {
                        if (isStartedPerson == true)
                        {
                            return;
                        }
                        else
                        {
                            continue;
                        }

                    }
                }
            }

        }

        /// <summary>
        /// Clears the flag and removes the first entry whose user id matches, then stops the scan.
        /// </summary>
        private void RemoveMultiSelected(OrgaPersonViewModel opvm)
        {
            foreach (OrgaPersonViewModel vm in this.mMultiSelectedUser.GetItems())
            {
                if (vm.UserInfo.UserId.Equals(opvm.UserInfo.UserId))
                {
                    vm.IsMultiSelected = false;
                    this.mMultiSelectedUser.Remove(vm);
                    break;
                }
            }
        }

        /// <summary>
        /// Each entry's visual flag is switched off before the set is emptied, so no item stays
        /// drawn as selected.
        /// </summary>
        private void ClearMultiSelected()
        {
            foreach (OrgaPersonViewModel vm in this.mMultiSelectedUser.GetItems())
            {
                vm.IsMultiSelected = false;
            }
            this.mMultiSelectedUser.Clear();
        }

        /// <summary>
        /// After the drag component handles the release, a plain release with neither Ctrl nor
        /// Shift held drops the multi-selection.
        /// </summary>
        public void _OrganizationTree_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseEventArgs e)
        {
            //드래그 드랍 처리를 위한 컴포넌트 이벤트 실행
            dragNDropComponent.PreviewMouseLeftButtonUp(sender, e);
            
            if (this.isCtrKeyPress == false && Keyboard.IsKeyDown(Key.LeftShift) == false)
            {
                this.ClearMultiSelected();
            }
        }

        public void _OrganizationTree_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            //드래그 드랍 처리를 위한 컴포넌트 이벤트 실행
            dragNDropComponent.MouseMove(sender, e);
        }

        /// <summary>
        /// With more than one user multi-selected, a right click opens one modal group profile for
        /// all of them. Otherwise it opens the clicked user's individual profile, keyed by that
        /// user's id so each user maps to one key.
        /// </summary>
        public void _OrganizationTree_PreviewMouseRightButtonUp(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Console.WriteLine("_OrganizationTree_PreviewMouseRightButtonUp sender=" + sender);
            TreeViewItem currentTVI = sender as TreeViewItem;
            if (currentTVI.Header.GetType() == typeof(OrgaPersonViewModel) || currentTVI.Header.GetType() == typeof(OrgaSelfInfoViewModel)
                || currentTVI.Header.GetType() == typeof(SearchOrgaPersonViewModel) || currentTVI.Header.GetType() == typeof(OrgaFavViewModel)) 
            {
                if(this.mMultiSelectedUser.GetItems().Count > 1)
                {
                    ProfileWindow profileWindow = new ProfileWindow(this.mMultiSelectedUser.GetItems(), ProfileWindow.ProfileWindowOpenType.GROUP);
                    profileWindow.ShowDialog();
                }
                else
                {
                    OrgaPersonViewModel opvm = currentTVI.Header as OrgaPersonViewModel;
                    String[] selectArgs = { opvm.UserInfo.UserId };
                    
                    GroupOffice.Common.BaseWindow.BaseWindow.ShowActiveSingleWindow(typeof(GroupOffice.Member.IndividualProfileWindow), opvm.UserInfo.UserId, selectArgs);
                }
            }
        }
        #endregion  ### Drag Event, Selected Hightlight Event ###

        /// <summary>
        /// The favorite icon carries its row's view model in Tag, and the current FavoriteFlag
        /// decides whether this click deletes or adds.
        /// </summary>
        private void faviroateIcon_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OrgaPersonViewModel findViewModel = ((System.Windows.Controls.Image)sender).Tag as OrgaPersonViewModel;
            CheckCurrentCompanyUser(findViewModel.UserInfo.UserId, findViewModel.UserInfo.FavoriteFlag);
        }

        /// <summary>
        /// Looks up the user's company in the local store before changing favorites. A null or
        /// empty result, or a company not found in the group company data, shows
        /// MSG_FAV_COMPANY_MISS and stops. Otherwise the status passed in selects deletion when it
        /// is On and addition in any other case.
        /// </summary>
        private void CheckCurrentCompanyUser(string userId, Define.FavoriteStatusType status)
        {
            OrganizationSqliteTask orgTask = new OrganizationSqliteTask();
            orgTask.delegateTaskComplete += (obj) =>
            {
                SqliteResultTO resultTO = obj as SqliteResultTO;
                if (resultTO.obj == null || resultTO.obj.ToString().Equals(""))
                {
                    GOMsgBox.Show(Properties.Resources.MSG_FAV_COMPANY_MISS, null);
                    return;
                }

                if (ApplicationCommonData.data.GroupCompany.ExistCompany(resultTO.obj.ToString()))
                {
                    if (status == Define.FavoriteStatusType.On)
                    {
                        //즐겨찾기 삭제
                        DeleteFavoriteUser(userId);
                    }
                    else
                    {
                        AddFavoriteUser(userId);
                    }
                }
                else
                {
                    GOMsgBox.Show(Properties.Resources.MSG_FAV_COMPANY_MISS, null);
                }
            };

            orgTask.GetMemberFromCompany(userId);
        }

        /// <summary>
        /// Sends the delete to the server first. Only on success is the local store updated and the
        /// delete event raised with the id taken from the server response, and MemberEventNotify
        /// then removes the entry from the tree. On failure the tree and the local store are left
        /// unchanged.
        /// </summary>
        private void DeleteFavoriteUser(String userId)
        {
            FavoriteWorker worker = new FavoriteWorker();
            worker.CommandComplete += (CommandResultTO obj) =>
            {
                CommandResultTO resultTO = obj;
                if (resultTO.code.Equals(GOExCode.SUCCESS))
                {
                    DeleteFavoriteUserToLocalDatabase(userId);

                    DeleteFavoriteUserTO dfuTo = resultTO.obj as DeleteFavoriteUserTO;
                    MemberEventHandler.Instance().notyDelFavoriteUser(dfuTo.ids[0]);
                }
                else
                {
                    GOMsgBox.Show(resultTO, null);
                }
            };
            worker.DeleteFavoriteUserCommand(userId);
        }

        /// <summary>
        /// The local delete's completion handler is empty, so its result is not checked.
        /// </summary>
        private void DeleteFavoriteUserToLocalDatabase(String userId)
        {
            OrganizationSqliteTask task = new OrganizationSqliteTask();
            task.delegateTaskComplete += (obj) =>
            {
            };
            task.DeleteFavorite(userId);
        }

        /// <summary>
        /// Mirrors DeleteFavoriteUser: the server command, then on success the local insert and an
        /// add event carrying the id from the response, which AddToOrgTreeFavoriteUser turns into a
        /// tree entry.
        /// </summary>
        private void AddFavoriteUser(String userId)
        {
            FavoriteWorker worker = new FavoriteWorker();
            worker.CommandComplete += (CommandResultTO obj) =>
            {
                CommandResultTO resultTO = obj;
                if (resultTO.code.Equals(GOExCode.SUCCESS))
                {
                    AddFavoriteUserToLocalDatabase(userId);

                    AddFavoriteUserTO aauTo = resultTO.obj as AddFavoriteUserTO;
                    MemberEventHandler.Instance().notyAddFavoriteUser(aauTo.data[0].id);
                }
                else
                {
                    GOMsgBox.Show(resultTO, null);
                }
            };
            worker.AddFavoriteUserCommand(userId);
        }

        /// <summary>
        /// The local insert's completion handler is empty, so its result is not checked.
        /// </summary>
        private void AddFavoriteUserToLocalDatabase(String userId)
        {
            OrganizationSqliteTask task = new OrganizationSqliteTask();
            task.delegateTaskComplete += (obj) =>
            {
            };
            task.AddFavorite(userId);
        }

        #region ### Chat Events ###
        /// <summary>
        /// Opens the group selection dialog modally. If it is confirmed with a non-empty selection,
        /// one chat member item is built per selected user. Two or more members open a new group
        /// chat window, and exactly one member opens the same one-to-one chat that OpenChatWindow
        /// would open.
        /// </summary>
        private void _GroupChatContextMenu_Click(object sender, RoutedEventArgs e)
        {
            GroupWindow groupWindow = new GroupWindow(null);
            if (groupWindow.ShowDialog() == true)
            {
                if (groupWindow.mDataCtx.SelectedGroupCollection.Count == 0) 
                {
                    return;
                }
                
                ChatMemberModel memberModel = new ChatMemberModel();
                foreach(GroupViewModel vm in groupWindow.mDataCtx.SelectedGroupCollection)
                {
                    ChatMemberModelItem memberItem = new ChatMemberModelItem();
                    memberItem.memberImage = vm.UserInfo.Thumbnail;
                    memberItem.memberName = vm.UserInfo.Name;
                    memberItem.memberSeq = vm.UserInfo.UserId;
                    memberItem.jobTitle = vm.UserInfo.Position;
                    memberModel.items.Add(memberItem);
                }
                
                if(memberModel.items.Count > 1)
                {
                    ChatNewWindowArg args = new ChatNewWindowArg();
                    args.parent = mParent;
                    args.members = memberModel;
                    
                    // A group chat is opened with a null unique name, unlike one-to-one chats,
                    // which are keyed by conversation.
                    GroupOffice.Common.BaseWindow.BaseWindow.ShowActiveSingleWindow(typeof(ChatWindow), null, args);
                }
                else if(memberModel.items.Count == 1)
                {
                    ChatWindowArg args = new ChatWindowArg();
                    args.parent = mParent;
                    args.openType = ChatWindow.ChatWindowOpenType.USER;
                    args.chatType = Define.ChatType.single;
                    args.chatSeq = ((ChatMemberModelItem)memberModel.items[0]).memberSeq;
                    args.name = ((ChatMemberModelItem)memberModel.items[0]).memberName;
                    args.jobTitle = ((ChatMemberModelItem)memberModel.items[0]).jobTitle;
                    args.thumbNailPath = ((ChatMemberModelItem)memberModel.items[0]).memberImage;
                    args.userId = ApplicationCommonData.data.My.UserId;
                    
                    GroupOffice.Common.BaseWindow.BaseWindow.ShowActiveSingleWindow(typeof(ChatWindow), ChatWindowManager.GetChatWindowUniqueName(args.chatType, args.chatSeq, args.userId), args);

                } else
                {
                    ChatWindowArg args = new ChatWindowArg();
                    args.parent = mParent;
                    args.openType = ChatWindow.ChatWindowOpenType.USER;
                    args.chatType = Define.ChatType.single;
                    args.chatSeq = ((ChatMemberModelItem)((Grid)sender).Tag).memberSeq;
                    args.name = ((ChatMemberModelItem)((Grid)sender).Tag).memberName;
                    args.jobTitle = ((ChatMemberModelItem)((Grid)sender).Tag).jobTitle;
                    args.thumbNailPath = ((ChatMemberModelItem)((Grid)sender).Tag).memberImage;
                    args.userId = ApplicationCommonData.data.My.UserId;
                    
                    GroupOffice.Common.BaseWindow.BaseWindow.ShowActiveSingleWindow(typeof(ChatWindow), ChatWindowManager.GetChatWindowUniqueName(args.chatType, args.chatSeq, args.userId), args);
                }
            }
        }

        /// <summary>
        /// A right click on a department row opens that department's profile modally. The exact
        /// type check means only tags whose runtime type is exactly OrgaDepartmentViewModel open
        /// it.
        /// </summary>
        private void OrgaDepartmentContainer_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (((Grid)sender).Tag.GetType() == typeof(OrgaDepartmentViewModel))
            {
                OrgaDepartmentViewModel tempViewModel = ((Grid)sender).Tag as OrgaDepartmentViewModel;
                ProfileWindow profileWindow = new ProfileWindow(tempViewModel, ProfileWindow.ProfileWindowOpenType.DEPARTMENT);
                profileWindow.ShowDialog();
            }
        }
        #endregion ### Chat Events ###

        #region ### Search, Search Result ##

        /// <summary>
        /// Clearing the box empties the search results, puts the organization collection back as
        /// the tree's source and stops a pending search. Any other text restarts the 500 ms timer,
        /// so the query runs only after a pause in typing. For example, keystrokes at 0, 100 and
        /// 200 ms produce one search at about 700 ms.
        /// </summary>
        private void _SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox text = sender as TextBox;
            this.searchText = text.Text;
            if(text.Text == String.Empty || text.Text.Equals(""))
            {
                if (this._SearchDataSource != null)
                {
                    this._SearchDataSource.Clear();
                }

                this._OrganizationTree.ItemsSource = _OrganizationDataSource;
                this.searchTimer?.Stop();
            }
            else
            {
                if (this.searchTimer != null)
                {
                    // Stopping and then starting a DispatcherTimer restarts its interval
                    // countdown, which is what delays the search until typing pauses.
                    this.searchTimer.Stop();
                    this.searchTimer.Start();
                }
                else
                {
                    this.searchTimer = new DispatcherTimer();
                    this.searchTimer.Interval = TimeSpan.FromMilliseconds(500);
                    this.searchTimer.Tick += SearchMember;
                    this.searchTimer.Start();
                }
            }            
        }
        /// <summary>
        /// Runs on the timer tick on the UI thread. It queries with the current searchText and
        /// stops the timer, so each pause in typing produces one query. When the result arrives and
        /// the box has been cleared in the meantime, the organization view is restored instead of
        /// showing the result.
        /// </summary>
        private void SearchMember(object sender, EventArgs e)
        {
            OrganizationSqliteTask task = new OrganizationSqliteTask();
            task.delegateTaskComplete += (result) => {
                SqliteResultTO resultTO = result as SqliteResultTO;
                try
                {
                    if (resultTO.code.Equals(GOExCode.SUCCESS) == true)
                    {
                        OrganizationModel model = resultTO.obj as OrganizationModel;
                        if (this.searchText.Equals("") || this.searchText == String.Empty)
                        {
                            if (this._SearchDataSource != null)
                            {
                                this._SearchDataSource.Clear();
                            }
                            ////Organization TreeView 변경
                            this._OrganizationTree.ItemsSource = _OrganizationDataSource;
                        }
                        else
                        {
                            if (this._SearchDataSource != null)
                            {
                                this._SearchDataSource.Clear();
                            }
                            else
                            {
                                // Created lazily on the first search that returns while the box is
                                // non-empty.
                                this._SearchDataSource = new CompositeCollection();
                            }
                            OrgaCategoryViewModel categoryViewModel = new OrgaCategoryViewModel();
                            int count = 0;
                            if (model.Children.Count > 0)
                            {
                                foreach (object obj in model.Children)
                                {
                                    // Results with no UserInfo are left out of the category,
                                    // although they still count toward the number in the header.
                                    if (((SearchOrgaPersonViewModel)obj).UserInfo != null)
                                    {
                                        //로그인유저정보가 있다면
                                        if (ApplicationCommonData.data.GroupCompany.ExistGroupInUser(((SearchOrgaPersonViewModel)obj).UserInfo.UserId) == true)
                                        {
                                            OrgaSelfInfoViewModel selfInfoViewModel = new OrgaSelfInfoViewModel();
                                            selfInfoViewModel.UserInfo = ((SearchOrgaPersonViewModel)obj).UserInfo;
                                            selfInfoViewModel.depth = ((SearchOrgaPersonViewModel)obj).depth;
                                            selfInfoViewModel.IsExpanded = ((SearchOrgaPersonViewModel)obj).IsExpanded;
                                            categoryViewModel.Children.Add(selfInfoViewModel);
                                        }
                                        else
                                        {
                                            categoryViewModel.Children.Add(obj);
                                            count++;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // An empty result shows a single placeholder item, so the category
                                // is never empty.
                                categoryViewModel.Children.Add(new SearchEmptyViewModel());
                            }
                            // The number in the header is the total number of rows returned,
                            // including wrapped self entries and entries left out for missing
                            // UserInfo. Three rows, one of them the signed-in user, give the label
                            // followed by "(3)".
                            categoryViewModel.CategoryName = Properties.Resources.LAB_SEARCH_RESULT + "(" + model.Children.Count + ")"; //"검색결과";
                            categoryViewModel.IsExpanded = true;
                            this._SearchDataSource.Add(categoryViewModel);
                            //Organization TreeView 변경
                            this._OrganizationTree.ItemsSource = this._SearchDataSource;
                        }
                    }
                    else
                    {
                        GOMsgBox.Show(resultTO, null);
                    }
                } catch(Exception ex)
                {
                    // Any exception while building the results is logged with the result object
                    // and not shown to the user. The tree keeps whatever source it had before.
                    Logger.writeError("SearchMember/delegateTaskComplete Exception-" + ex.Message + ", SqliteResultTO=" + resultTO);
                }
            };
            task.SearchOrganization(this.searchText);

            // The timer is stopped after the query has been issued, so the next tick only comes
            // after a new keystroke restarts it.
            this.searchTimer.Stop();
        }
        
        private void _SearchTextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The Down arrow in the search box moves keyboard focus into the tree.
            if (e.Key == System.Windows.Input.Key.Down)
            {
                this._OrganizationTree.Focus();
            }
        }

        private void _OrganizationTree_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Enter opens a chat with the selected item, and OpenChatWindow ignores items that are
            // not persons.
            if (e.Key == Key.Return)
            {
                OpenChatWindow(this._OrganizationTree.SelectedItem);
            }
            else if (e.Key == Key.Up)
            {
                // Up on a top-level header moves focus back to the search box. This happens for
                // the search result header, which is matched with Contains because of its count
                // suffix, for the favorites header, and for the organization header only when it
                // is the single top-level entry, that is, when no favorites category sits above
                // it.
                if (this._OrganizationTree.SelectedItem != null && this._OrganizationTree.SelectedItem.GetType() == typeof(OrgaCategoryViewModel))
                {
                    OrgaCategoryViewModel ocvm = (OrgaCategoryViewModel)this._OrganizationTree.SelectedItem;
                    if ((ocvm.CategoryName.Contains(Properties.Resources.LAB_SEARCH_RESULT) == true)
                        || ocvm.CategoryName.Equals(Properties.Resources.LAB_FAVORITE)
                        || (ocvm.CategoryName.Contains(Properties.Resources.LAB_ORGANIZATION) && this._OrganizationDataSource.Count == 1))
                    {
                        this._SearchTextBox.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first, pre-order search for the department or company node whose DeptId equals
        /// deptId. Each node is tested before its children, and the first match is returned, or
        /// null when there is none. A company node is returned with its runtime type unchanged,
        /// which the Shift selection caller relies on. Categories named LAB_FAVORITE are not
        /// searched, so ids inside favorite company groups are never matched.
        /// </summary>
        private object findDeptInOrganizationDataSource(CompositeCollection data, String deptId)
        {
            for (int i = 0; i < data.Count; i++)
            {
                if (data[i].GetType() == typeof(OrgaDepartmentViewModel) || data[i].GetType() == typeof(OrgCompanyViewModel))
                {
                    OrgaDepartmentViewModel temp = (OrgaDepartmentViewModel)data[i];
                    if (deptId.Equals(temp.DeptId) == true)
                    {
                        return temp;
                    }
                    object tempResult = findDeptInOrganizationDataSource(((OrgaDepartmentViewModel)data[i]).Children, deptId);
                    if (tempResult != null)
                    {
                        return tempResult;
                    }
                }
                else if (data[i].GetType() == typeof(OrgaCategoryViewModel))
                {
                    // Skipping favorites stops a company group inside favorites, whose DeptId is a
                    // company id, from being matched ahead of the real organization node.
                    if (!((OrgaCategoryViewModel)data[i]).CategoryName.Equals(Properties.Resources.LAB_FAVORITE))
                    {
                        object tempResult = findDeptInOrganizationDataSource(((OrgaCategoryViewModel)data[i]).Children, deptId);
                        if (tempResult != null)
                        {
                            return tempResult;
                        }
                    }
                }
            }

            return null;
        }
        #endregion ### Search, Search Result ###
    }
}
