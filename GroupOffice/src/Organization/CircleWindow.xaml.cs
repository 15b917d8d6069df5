/*
 * A WPF dialog where the user picks target circles: organization departments or people, position,
 * grade or duty codes, or user groups, which are added to a target list kept by a
 * CircleCollectionManager. The left tree switches its ItemsSource between three
 * CompositeCollections: the organization tree, search results, and the current domain code or user
 * group list. The combo box and the search box decide which one is shown. Data comes back through
 * completion callbacks of OrganizationSqliteTask or AlimTalkWorker, which fill a collection and
 * rebind the tree. The caller reads the chosen targets through exportTargetingCircle after the
 * dialog sets DialogResult.
 */
using log4net;
using GroupOffice.AlimTalk.Worker;
using GroupOffice.AlimTalk.TransObject;
using GroupOffice.Common;
using GroupOffice.Common.BaseWindow;
using GroupOffice.Common.Sqlite;
using GroupOffice.Config;
using GroupOffice.Organization.Data;
using GroupOffice.Organization.Model;
using GroupOffice.Util;
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

using GroupOffice.Common.Control;

namespace GroupOffice.Organization
{
    /// <summary>
    /// CircleWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CircleWindow : BaseWindow
    {
        // 초대대상 Tree에서 Add버튼을 누르면 추가된 데이터셋이 준비된다.

        #region [Variable]
        
        private CircleCollectionManager mCircleCollectionManager;

        /// <summary>
        /// Created up front, so rebinding the tree to it before the organization has loaded just
        /// shows an empty tree.
        /// </summary>
        private CompositeCollection _OrganizationDataSource = new CompositeCollection();
        /// <summary>
        /// Stays null until the first search result arrives, which is why every use checks for null
        /// first.
        /// </summary>
        private CompositeCollection _SearchDataSource;
        /// <summary>
        /// Shared by domain codes and user groups; it is cleared on each load, so it only ever
        /// holds the category that was loaded last.
        /// </summary>
        private CompositeCollection _DomainCodesDataSource;

        /// <summary>
        /// Company id passed to every organization, domain code and search query.
        /// </summary>
        private string mCompanyId = "";

        #endregion

        #region [Init]

        /// <summary>
        /// 일반 상황은 전달할 CompositeCollection이 없이 생성자가 생성된다.
        /// </summary>
        /// <param name="companyID"></param>
        public CircleWindow(BaseWindow parent, String companyID)
        {
            InitializeComponent();

            mCompanyId = companyID;
            mParentWindow = parent;
            
            // Without seed data the target list starts empty.
            mCircleCollectionManager = new CircleCollectionManager();

            initSearch();
        }


        /// <summary>
        /// 오브젝트 생성시 CompositeCollection을 전달하는 생성자다.
        /// </summary>
        /// <param name="data"></param>
        public CircleWindow(BaseWindow parent, CompositeCollection data, String companyID)
        {
            InitializeComponent();

            mCompanyId = companyID;
            mParentWindow = parent;
            
            // The manager is seeded with the given collection, so targets chosen earlier show up
            // again once the list is bound in the Loaded handler.
            mCircleCollectionManager = new CircleCollectionManager(data);

            initSearch();
        }

         /* 사용여부에 따른 검색 placeholder 문구 구분 */
        void initSearch() {

            // The hint text reflects whether the organization tree is in use, because the same
            // flag decides whether InitializeOrganization loads anything.
            bool isUseCompany = ApplicationCommonData.data.GroupCompany.isUesOrgByCompanies();

            if(isUseCompany) {

                _SearchTextBox.HintText = Properties.Resources.LAB_GROUP_MEMBERSEARCH;

            } else {

                _SearchTextBox.HintText = Properties.Resources.LAB_GROUP_MEMBERSEARCH_EXCLUDE_GROUP;

            }

        }

        protected override void SetOnTitleLeft(ContentPresenter presenter)
        {
            SetTitleText(Properties.Resources.PUBSUB_WRITE_TARGET_ADD, presenter);
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Base window setup runs on Loaded rather than in the constructor, after
            // InitializeComponent has built the controls.
            initializeBaseWindow();
            DisableMaximizeButton();
            SetParentWindowCenterPosition();
            this.Icon = ImageUtil.IconToBitmapFram(Properties.Resources.icon32);

            // WPF does not allow ItemsSource to be set while the Items collection still holds
            // entries, so it is emptied first.
            _targetCircleList.Items.Clear();
            _targetCircleList.ItemsSource = mCircleCollectionManager.GetItemsSource();
            
            // The organization tree is requested last; it fills in later when the task callback
            // runs.
            InitializeOrganization();
        }

        /// <summary>
        /// Returns the same GetItemsSource result the target list is bound to, so it reflects every
        /// add and remove made in the dialog.
        /// </summary>
        public CompositeCollection exportTargetingCircle()
        {
            return mCircleCollectionManager.GetItemsSource();
        }
        #endregion

        #region [Init Organization]

        private void InitializeOrganization()
        {
            // 사용하지 않을 때
            if(!ApplicationCommonData.data.GroupCompany.isUesOrgByCompanies()) {
                // With the feature off, _OrganizationDataSource stays empty, and the tree only
                // gets content from the search box or the combo box.
                return;
            }

            OrganizationSqliteTask mDbTask = new OrganizationSqliteTask();
            
            mDbTask.delegateTaskComplete += delegate(Object obj) {
                GroupOffice.Common.Sqlite.SqliteResultTO resultTO = obj as SqliteResultTO;

                if (resultTO.code.Equals(GOExCode.SUCCESS))
                {
                    GroupOffice.Organization.Model.OrganizationModel organizationModel = resultTO.obj as GroupOffice.Organization.Model.OrganizationModel;

                    // The model's children are wrapped under one expanded root category labelled
                    // with the organization label.
                    OrgaCategoryViewModel organization = new OrgaCategoryViewModel();
                    organization.CategoryName = Properties.Resources.LAB_ORGANIZATION;
                    organization.Children = organizationModel.Children;

                    organization.IsExpanded = true;

                    // The category is added, not swapped in, so each successful callback adds one
                    // more root to the collection.
                    _OrganizationDataSource.Add(organization);

                    // Items must be empty before ItemsSource is assigned, the same WPF rule as for
                    // the target list.
                    _OrganizationTree.Items.Clear();
                    _OrganizationTree.ItemsSource = _OrganizationDataSource;
                }
                else
                {
                    GOMsgBox.Show(resultTO);
                }
            };

            mDbTask.SelectOrganizationByCompany("", mCompanyId);
        }

        /// <summary>
        /// Loads the codes of one type, for example POSITION, and shows them under one expanded
        /// category titled by getDomainTypeToTitle.
        /// </summary>
        private void getDomainCodes(string codeType, string companyId)
        {
            OrganizationSqliteTask mDbTask = new OrganizationSqliteTask();

            mDbTask.delegateTaskComplete += delegate(Object obj) {
                GroupOffice.Common.Sqlite.SqliteResultTO resultTO = obj as SqliteResultTO;

                if (resultTO.code.Equals(GOExCode.SUCCESS))
                {
                    if (_DomainCodesDataSource == null)
                    {
                        _DomainCodesDataSource = new CompositeCollection();
                    }

                    // Clearing here means switching from grade to duty replaces the old category
                    // instead of stacking both.
                    _DomainCodesDataSource.Clear();

                    OrgaCategoryViewModel domains = new OrgaCategoryViewModel();
                    domains.CategoryName = getDomainTypeToTitle(codeType);
                    domains.IsExpanded = true;

                    List<DomainCodeViewModel> domainCodeModel = resultTO.obj as List<DomainCodeViewModel>;

                    foreach (DomainCodeViewModel item in domainCodeModel)
                    {
                        domains.Children.Add(item);
                    }

                    _DomainCodesDataSource.Add(domains);

                    _OrganizationTree.ItemsSource = _DomainCodesDataSource;
                }
                else
                {
                    GOMsgBox.Show(resultTO);
                }
            };

            mDbTask.GetDomainCodes(codeType, companyId);
        }

        /// <summary>
        /// The match ignores case through ToUpper, so "grade" and "GRADE" both give
        /// CIRCLE_TYPE_GRADE. Any other code gives an empty title, and its category shows no name.
        /// </summary>
        private string getDomainTypeToTitle(string code)
        {
            if (code.ToUpper().Equals("POSITION"))
            {
                return Properties.Resources.CIRCLE_TYPE_POSITION;
            }
            else if (code.ToUpper().Equals("GRADE"))
            {
                return Properties.Resources.CIRCLE_TYPE_GRADE;
            }
            else if (code.ToUpper().Equals("DUTY"))
            {
                return Properties.Resources.CIRCLE_TYPE_DUTY;
            }
            else
            {
                return "";
            }
        }

        private void DomainCodeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against the selection event firing before the tree control exists or is
            // ready, for example while the XAML is still being built.
            if (_OrganizationTree == null || _OrganizationTree.Items == null) {
                return;
            }

            // "ORG" brings back the organization tree and the search box. "USERGROUP" loads groups
            // from the worker. Any other value is taken as a domain code type and passed to the
            // query and the title mapping as it stands.
            if (DomainCodeCombo.SelectedValue.Equals("ORG"))
            {
                _SearchLayer.Visibility = Visibility.Visible;
                _OrganizationTree.ItemsSource = _OrganizationDataSource;
            }
            else if (DomainCodeCombo.SelectedValue.Equals("USERGROUP"))
            {
                _SearchLayer.Visibility = Visibility.Collapsed;
                getUserGroup();
            }
            else
            {
                _SearchLayer.Visibility = Visibility.Collapsed;
                getDomainCodes(DomainCodeCombo.SelectedValue.ToString(), mCompanyId);
            }
        }

        /// <summary>
        /// Each UserGroupData is copied into a DomainCodeViewModel (code, id, name), so the Add
        /// button and double click handle groups the same way as domain codes.
        /// </summary>
        private void getUserGroup()
        {
            AlimTalkWorker alimTalkWorker = new AlimTalkWorker();
            alimTalkWorker.CommandComplete += delegate(CommandResultTO obj)
            {
                if (obj.code.Equals(GOExCode.SUCCESS))
                {
                    if (_DomainCodesDataSource == null)
                    {
                        _DomainCodesDataSource = new CompositeCollection();
                    }

                    _DomainCodesDataSource.Clear();

                    OrgaCategoryViewModel domains = new OrgaCategoryViewModel();
                    // A fixed literal title, unlike the domain code categories, which use resource
                    // strings.
                    domains.CategoryName = "USERGROUP";
                    domains.IsExpanded = true;

                    UserGroupListTO userGroupListTO = (UserGroupListTO)obj.obj;

                    DomainCodeViewModel domainCode;
                    foreach (UserGroupData item in userGroupListTO.data)
                    {
                        domainCode = new DomainCodeViewModel();
                        domainCode.code = item.code;
                        domainCode.id = item.id;
                        domainCode.name = item.name;

                        domains.Children.Add(domainCode);
                    }

                    _DomainCodesDataSource.Add(domains);

                    _OrganizationTree.ItemsSource = _DomainCodesDataSource;
                } else {
                    // A failure here is only logged. The SQLite loaders show a message box
                    // instead.
                    Logger.writeError("getUserGroup code="+obj.code+", name="+obj.name+", message="+obj.message);
                }
            };

            alimTalkWorker.GetUserGroupListCommand();
        }

        #endregion

        #region Event Handler

        private void AddCircle_Click(object sender, RoutedEventArgs e)
        {
            if (_OrganizationTree.SelectedItem == null)
            {
                // 데이터 없음.
                return;
            }

            // 조직도를 사용하지 않는 경우의 타입은 SearchOrgaPersonViewModel이다.
            if (_OrganizationTree.SelectedItem.GetType() == typeof(OrgaDepartmentViewModel))
            {
                mCircleCollectionManager.AddCircleFromModel((OrgaDepartmentViewModel)_OrganizationTree.SelectedItem);
            }
            else if (_OrganizationTree.SelectedItem.GetType() == typeof(OrgaPersonViewModel) || _OrganizationTree.SelectedItem.GetType() == typeof(SearchOrgaPersonViewModel))
            {
                mCircleCollectionManager.AddCircleFromModel((OrgaPersonViewModel)_OrganizationTree.SelectedItem);
            }
            else if (_OrganizationTree.SelectedItem.GetType() == typeof(DomainCodeViewModel))
            {
                // The combo value, such as "POSITION" or "USERGROUP", is passed along so the
                // manager knows which kind of code was picked.
                mCircleCollectionManager.AddCircleFromModel((DomainCodeViewModel)_OrganizationTree.SelectedItem, DomainCodeCombo.SelectedValue.ToString());
            }
        }

        private void CircleItemDel_Click(object sender, RoutedEventArgs e)
        {
            // The delete button's Tag carries the target item it removes.
            mCircleCollectionManager.RemoveCircle((sender as Button).Tag);
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog. The manager's contents are left as they are
            // whichever button is pressed.
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Desc : 조직도의 멤버를 더블클릭했을때 멤버를 추가함.
        /// Date : 17.07.24
        /// </summary>
        public void _OrganizationTree_MouseDoubleClick(Object obj, MouseButtonEventArgs arg)
        {
            // The sender is the TreeViewItem that was clicked, and its Header is the bound view
            // model. A department is not added on double click; only people and codes are.
            // Departments are added with the Add button or a right click.
            Console.WriteLine("_OrganizationTree_MouseDoubleClick : " + (obj as TreeViewItem).Header);
            if ((obj as TreeViewItem).Header.GetType() == typeof(OrgaPersonViewModel) || (obj as TreeViewItem).Header.GetType() == typeof(SearchOrgaPersonViewModel))
            {
                mCircleCollectionManager.AddCircleFromModel((OrgaPersonViewModel)(obj as TreeViewItem).Header);
            }
            else if ((obj as TreeViewItem).Header.GetType() == typeof(DomainCodeViewModel))
            {
                mCircleCollectionManager.AddCircleFromModel((DomainCodeViewModel)(obj as TreeViewItem).Header, DomainCodeCombo.SelectedValue.ToString());
            }
        }

        private void _targetCircleList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            mCircleCollectionManager.RemoveCircle(_targetCircleList.SelectedItem);
        }

        #region [OrganizationTree]
        private void OrgaDepartmentContainer_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The Grid's Tag holds the department view model, so a right click adds the whole
            // department at once.
            if ((sender as Grid).Tag.GetType() == typeof(OrgaDepartmentViewModel))
            {
                OrgaDepartmentViewModel dept = (sender as Grid).Tag as OrgaDepartmentViewModel;
                mCircleCollectionManager.AddCircleFromModel(dept);
            }
        }
        #endregion

        #region [Search]

        /// <summary>
        /// Holds the latest text. The timer tick reads it to run the query, and the result callback
        /// reads it again to see whether the box was cleared in the meantime.
        /// </summary>
        private string searchText;
        /// <summary>
        /// Created on the first non-empty input and reused after that.
        /// </summary>
        private DispatcherTimer searchTimer;

        private void _SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;

            searchText = tb.Text;

            // Empty input clears old results, brings back the organization tree and stops any
            // pending timer, so no query runs for the cleared text.
            if (tb.Text == string.Empty || tb.Text.Equals(""))
            {
                if (_SearchDataSource != null)
                {
                    _SearchDataSource.Clear();
                }

                _OrganizationTree.ItemsSource = _OrganizationDataSource;

                searchTimer?.Stop();
                return;
            }

            // Stopping and restarting the timer resets its 500 ms wait. Typing "k", "ki", "kim"
            // quickly therefore runs a single search, for "kim", half a second after the last key.
            if (searchTimer != null)
            {
                searchTimer.Stop();
                searchTimer.Start();
            }
            else
            {
                searchTimer = new DispatcherTimer();
                searchTimer.Interval = TimeSpan.FromMilliseconds(500);
                searchTimer.Tick += new EventHandler(SearchMember);
                searchTimer.Start();
            }

        }

        private void SearchMember(object sender, EventArgs e)
        {
            // Runs on the timer tick with whatever searchText holds at that moment.
            OrganizationSqliteTask mDbTask = new OrganizationSqliteTask();

            mDbTask.delegateTaskComplete += delegate(Object obj) {
                GroupOffice.Common.Sqlite.SqliteResultTO resultTO = obj as SqliteResultTO;

                try
                {
                    if (resultTO.code.Equals(GOExCode.SUCCESS))
                    {
                        GroupOffice.Organization.Model.OrganizationModel organizationModel = resultTO.obj as GroupOffice.Organization.Model.OrganizationModel;

                        // The box may have been emptied after the query started. In that case the
                        // results are thrown away and the organization tree is shown again.
                        if (searchText.Equals("") || searchText == string.Empty)
                        {
                            if (_SearchDataSource != null)
                            {
                                _SearchDataSource.Clear();
                            }

                            _OrganizationTree.ItemsSource = _OrganizationDataSource;
                        }
                        else
                        {
                            if (_SearchDataSource != null)
                            {
                                _SearchDataSource.Clear();
                            }
                            else {
                                _SearchDataSource = new CompositeCollection();
                            }

                            OrgaCategoryViewModel searchResult = new OrgaCategoryViewModel();

                            int cnt = 0;

                            if (organizationModel.Children.Count > 0)
                            {
                                foreach (var item in organizationModel.Children)
                                {

                                    // Every child is treated as a SearchOrgaPersonViewModel, and
                                    // entries without UserInfo are skipped. Any exception inside
                                    // this callback is caught and logged below.
                                    if (((SearchOrgaPersonViewModel)item).UserInfo != null)
                                    {
                                        // Users reported by ExistGroupInUser are shown as
                                        // OrgaSelfInfoViewModel copies of UserInfo, depth and
                                        // IsExpanded. The Add handlers match none of their types,
                                        // so these users cannot be added. All other hits are added
                                        // as they are.
                                        if (ApplicationCommonData.data.GroupCompany.ExistGroupInUser(((SearchOrgaPersonViewModel)item).UserInfo.UserId))
                                        {
                                            OrgaSelfInfoViewModel appliedItem = new OrgaSelfInfoViewModel();
                                            appliedItem.UserInfo = ((SearchOrgaPersonViewModel)item).UserInfo;
                                            appliedItem.depth = ((SearchOrgaPersonViewModel)item).depth;
                                            appliedItem.IsExpanded = ((SearchOrgaPersonViewModel)item).IsExpanded;
                                            searchResult.Children.Add(appliedItem);
                                        }
                                        else
                                        {
                                            searchResult.Children.Add(item);
                                            cnt++;

                                        }

                                    }
                                }
                            }
                            else
                            {
                                // No hits gives a single SearchEmptyViewModel placeholder, so the
                                // category is never empty.
                                searchResult.Children.Add(new SearchEmptyViewModel());
                            }

                            // The count comes from the model's totalCount, not from the children
                            // shown. With two hits skipped for null UserInfo and totalCount 5, the
                            // title still reads the search label followed by "(5)".
                            searchResult.CategoryName = Properties.Resources.LAB_SEARCH_RESULT + "(" + organizationModel.totalCount + ")";
                            searchResult.IsExpanded = true;

                            _SearchDataSource.Add(searchResult);

                            _OrganizationTree.ItemsSource = _SearchDataSource;
                        }
                    }
                    else
                    {
                        GOMsgBox.Show(resultTO);
                    }
                } catch (Exception exception)
                {
                    // Errors here are only logged with the result object; the user sees no
                    // message.
                    Logger.writeError("SearchMember/delegateTaskComplete Exception-"+exception.Message+", SqliteResultTO="+resultTO);
                }


            };

            mDbTask.SearchOrganizationByCompany(searchText, mCompanyId);

            // A DispatcherTimer keeps ticking until it is stopped, so it is stopped after each
            // query to make it fire once per pause in typing.
            searchTimer.Stop();
        }

        private void _SearchTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                // The Down arrow moves focus from the search box to the tree, so the results can
                // be walked with the keyboard.
                _OrganizationTree.Focus();
            }
        }
        #endregion

        #endregion
    }
}
