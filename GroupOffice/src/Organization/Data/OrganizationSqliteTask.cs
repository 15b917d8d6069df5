/*
 * Queues organization database commands and later runs them on this same object, turning raw rows
 * into tree models. Each public method stores a command code and its parameters in the inherited
 * mCommand and mParamMap, then hands this object to the SqliteTaskMgt singleton. When worker runs,
 * it reads those fields, calls the matching OrganizationSqliteData method and publishes a
 * SqliteResultTO through mResultObject. A call made before worker has read the fields overwrites
 * them. The Make*Model helpers build OrganizationModel trees of company, department and person
 * view models, resolving user ids through the UsersInfoMap singleton.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Windows.Data;
using GroupOffice.Common;
using GroupOffice.Common.Sqlite;
using GroupOffice.Organization.Model;
using GroupOffice.Organization.TransObject;
using GroupOffice.Properties;
using GroupOffice.Util;

namespace GroupOffice.Organization.Data
{
    class OrganizationSqliteTask : SqliteTask
    {
        /// <summary>
        /// Command codes kept in mCommand and switched on in worker. Two public methods can share
        /// one code and differ only in parameters, as SelectOrganization and
        /// SelectOrganizationByCompany do.
        /// </summary>
        private const int DELETE_ALL_TABLE = 1;
        private const int DELETE_DEPT_TABLE = 2;
        private const int DELETE_MEMBER_TABLE = 3;
        private const int DELETE_RELATION_TABLE = 4;
        private const int SYNC_DEPARTMENT = 5;
        private const int SYNC_USERS = 6;
        private const int SYNC_RELATION = 7;
        private const int SYNC_DOMAIN_CODES = 8;
        private const int DELETE_EXIST_ORG_COMPANY = 9;
        private const int INSERT_FAVORITE = 10;
        private const int GET_USER_INFO_MAP = 11;
        private const int MAKE_SITE_ROOT_ORG = 12;
        private const int SELECT_FAVORITE = 13;
        private const int SELECT_ORGANIZATION = 14;
        private const int SEARCH_ORGANIZATION = 15;
        private const int GET_MEMBER_FROM_COMPANY = 16;
        private const int ADD_FAVORITE = 17;
        private const int DELETE_FAVORITE = 18;
        private const int GET_DOMAIN_CODES = 19;
        private const int SELECT_PROFILE_ITEMS = 20;

        /// <summary>
        /// Keys into mParamMap: push writes values under them and worker reads them back, casting
        /// each to the type its command expects.
        /// </summary>
        private const string F_DATA = "DATA";
        private const string F_COMPANYID = "COMPANYID";
        private const string F_COMPANYNAME = "COMPANYNAME";
        private const string F_DEPTID = "DEPTID";
        private const string F_USERID = "USERID";
        private const string F_SEARCHTEXT = "SEARCHTEXT";
        private const string F_CODETYPE = "CODETYPE";

        // LoginWorker runs one task object twice (delete, then sync): parameters are replaced, not added
        private void push(int command, params object[] keyValues)
        {
            mCommand = command;
            // keyValues is read as key, value pairs. An odd-length array makes keyValues[i + 1]
            // throw IndexOutOfRangeException, after mCommand has already changed.
            for (int i = 0; i < keyValues.Length; i += 2)
                mParamMap[keyValues[i]] = keyValues[i + 1];
            // Only a reference to this object is queued, so worker sees whatever mCommand and
            // mParamMap hold when it runs, not a snapshot.
            SqliteTaskMgt.getInstance().push(this);
        }

        public void DeleteAllTable() { push(DELETE_ALL_TABLE); }

        public void DeleteDeptTable(string companyId) { push(DELETE_DEPT_TABLE, F_COMPANYID, companyId); }

        public void DeleteMemberTable(string companyId) { push(DELETE_MEMBER_TABLE, F_COMPANYID, companyId); }

        public void DeleteRelationTable(string companyId) { push(DELETE_RELATION_TABLE, F_COMPANYID, companyId); }

        public void SyncDepartment(List<DepartmentData> data, string companyId) { push(SYNC_DEPARTMENT, F_DATA, data, F_COMPANYID, companyId); }

        public void SyncUsers(List<UsersData> data, string companyId) { push(SYNC_USERS, F_DATA, data, F_COMPANYID, companyId); }

        public void SyncRelation(List<RelationData> data, string companyId) { push(SYNC_RELATION, F_DATA, data, F_COMPANYID, companyId); }

        public void SyncDomainCodes(DomainCode data, string companyId) { push(SYNC_DOMAIN_CODES, F_DATA, data, F_COMPANYID, companyId); }

        public void DeleteExistOrgCompanyData(List<CompanyConfigInfo> removeCompaniesRevision) { push(DELETE_EXIST_ORG_COMPANY, F_DATA, removeCompaniesRevision); }

        public void InsertFavorite(List<FavoriteUserData> data) { push(INSERT_FAVORITE, F_DATA, data); }

        public void GetUserInfoMap() { push(GET_USER_INFO_MAP); }

        public void MakeSiteRootOrg(string companyId, string companyName) { push(MAKE_SITE_ROOT_ORG, F_COMPANYID, companyId, F_COMPANYNAME, companyName); }

        public void SelectFavorite() { push(SELECT_FAVORITE); }

        /// <summary>
        /// The empty company id is written explicitly so no id left in mParamMap by an earlier
        /// command is reused. In MakeOrganizationModel, empty means only companies flagged
        /// UserUseOrg are listed.
        /// </summary>
        public void SelectOrganization(string firstDeptId) { push(SELECT_ORGANIZATION, F_DEPTID, firstDeptId, F_COMPANYID, ""); }

        public void SelectOrganizationByCompany(string deptId, string companyId) { push(SELECT_ORGANIZATION, F_DEPTID, deptId, F_COMPANYID, companyId); }

        /// <summary>
        /// The empty company id is written here too, replacing any id an earlier command left in
        /// mParamMap.
        /// </summary>
        public void SearchOrganization(string searchText) { push(SEARCH_ORGANIZATION, F_SEARCHTEXT, searchText, F_COMPANYID, ""); }

        public void SearchOrganizationByCompany(string searchText, string companyId) { push(SEARCH_ORGANIZATION, F_SEARCHTEXT, searchText, F_COMPANYID, companyId); }

        public void GetMemberFromCompany(string userId) { push(GET_MEMBER_FROM_COMPANY, F_USERID, userId); }

        public void AddFavorite(string userId) { push(ADD_FAVORITE, F_USERID, userId); }

        public void DeleteFavorite(string userId) { push(DELETE_FAVORITE, F_USERID, userId); }

        public void GetDomainCodes(string codeType, string companyId) { push(GET_DOMAIN_CODES, F_CODETYPE, codeType, F_COMPANYID, companyId); }

        public void SelectProfileItems(string userId, string companyId) { push(SELECT_PROFILE_ITEMS, F_USERID, userId, F_COMPANYID, companyId); }

        public override void worker(object sender, DoWorkEventArgs e)
        {
            var data = new OrganizationSqliteData();
            var result = new SqliteResultTO();
            // The code starts as success, and only the two catch blocks change it. An mCommand
            // with no matching case leaves result.obj unset but still reports success.
            result.code = GOExCode.SUCCESS;
            try
            {
                // F_COMPANYID is read once for every command, including those that ignore it. The
                // "as" cast yields null when the stored value is not a string.
                string companyId = mParamMap[F_COMPANYID] as string;
                switch (mCommand)
                {
                    case DELETE_ALL_TABLE:
                        result.obj = data.deleteAllTable();
                        break;
                    case DELETE_DEPT_TABLE:
                        result.obj = data.deleteTable("department", companyId);
                        break;
                    case DELETE_MEMBER_TABLE:
                        result.obj = data.deleteTable("member", companyId);
                        break;
                    case DELETE_RELATION_TABLE:
                        result.obj = data.deleteTable("relation", companyId);
                        break;
                    case SYNC_DEPARTMENT:
                        result.obj = data.syncDepartment((List<DepartmentData>)mParamMap[F_DATA], companyId);
                        break;
                    case SYNC_USERS:
                        result.obj = data.syncUsers((List<UsersData>)mParamMap[F_DATA], companyId);
                        break;
                    case SYNC_RELATION:
                        result.obj = data.syncRelation((List<RelationData>)mParamMap[F_DATA], companyId);
                        break;
                    case SYNC_DOMAIN_CODES:
                        result.obj = data.syncDomainCodes((DomainCode)mParamMap[F_DATA], companyId);
                        break;
                    case DELETE_EXIST_ORG_COMPANY:
                        result.obj = data.deleteCompanyData((List<CompanyConfigInfo>)mParamMap[F_DATA]);
                        break;
                    case INSERT_FAVORITE:
                        result.obj = data.insertFavorite((List<FavoriteUserData>)mParamMap[F_DATA]);
                        break;
                    case GET_USER_INFO_MAP:
                        result.obj = data.loadUserInfoMap(UsersInfoMap.Instance().usersInfoMap);
                        break;
                    case MAKE_SITE_ROOT_ORG:
                        result.obj = data.makeSiteRootOrg(companyId, mParamMap[F_COMPANYNAME] as string);
                        break;
                    case SELECT_FAVORITE:
                        result.obj = MakeFavoriteModel(data);
                        break;
                    case SELECT_ORGANIZATION:
                        result.obj = MakeOrganizationModel(data, mParamMap[F_DEPTID] as string, companyId);
                        break;
                    case SEARCH_ORGANIZATION:
                        result.obj = MakeSearchModel(data, mParamMap[F_SEARCHTEXT] as string, companyId);
                        break;
                    case GET_MEMBER_FROM_COMPANY:
                        result.obj = data.getMemberCompany(mParamMap[F_USERID] as string);
                        break;
                    case ADD_FAVORITE:
                        result.obj = data.addFavorite(mParamMap[F_USERID] as string);
                        break;
                    case DELETE_FAVORITE:
                        result.obj = data.deleteFavorite(mParamMap[F_USERID] as string);
                        break;
                    case GET_DOMAIN_CODES:
                        result.obj = data.selectDomainCodes(mParamMap[F_CODETYPE] as string, companyId);
                        break;
                    case SELECT_PROFILE_ITEMS:
                        // 프로필 표시 항목 설정(ProfileVisibleConfigWindow)에서 그 회사에 고른 항목
                        CompanyConfigInfo config = ApplicationConfigData.GetConfig().GetCompanyConfig(companyId);
                        // A company with no config passes an empty item list rather than null.
                        result.obj = data.selectProfileItems(mParamMap[F_USERID] as string, config == null ? "" : config.ProfileVisibleItems);
                        break;
                }
            }
            catch (SQLiteException se)
            {
                // Both caught exception kinds map to the same SQL error code and message. Any
                // other exception leaves worker before mResultObject is assigned.
                result.code = GOExCode.ERR_C_SQL;
                result.message = Resources.MSG_ERR_SQL;
                Logger.writeError("OrganizationSqliteTask/worker SQLiteException msg - " + se.Message + ", Source=" + se.Source + ", Command=" + mCommand);
            }
            catch (NullReferenceException ne)
            {
                result.code = GOExCode.ERR_C_SQL;
                result.message = Resources.MSG_ERR_SQL;
                Logger.writeError("OrganizationSqliteTask/worker Command=" + mCommand + ", NullReferenceException msg - " + ne.Message + ", Source=" + ne.Source);
            }
            finally
            {
                // Runs on success and on both caught paths, so the data object is closed before
                // the result is published.
                data.Close();
            }

            // The result is published only after the data object is closed.
            mResultObject = result;
        }

        /// <summary>
        /// 즐겨찾기: 회사가 둘 이상이면 회사별로 묶는다 (OrganizationPage.AddToOrgTreeFavoriteUser 와 같은 모양)
        /// </summary>
        private object MakeFavoriteModel(OrganizationSqliteData data)
        {
            // In the multi-company case, top-level Children holds only company nodes, so
            // totalCount counts companies, not users. For example, favorites in companies A, A and
            // B with two valid companies give A(2 users), B(1 user) and totalCount 2.
            OrganizationModel model = new OrganizationModel();
            CompanyGroup companies = ApplicationCommonData.data.GroupCompany;
            foreach (UserInfoModel user in data.selectFavoriteUsers(UsersInfoMap.Instance().usersInfoMap))
            {
                OrgaFavViewModel fav = new OrgaFavViewModel();
                fav.UserInfo = user;
                // The ?? keeps a null CompanyId out of ExistCompany. With more than one valid
                // company, a favorite whose company is not in the group matches neither branch and
                // is left out.
                if (companies.GetValidCompaniesCount() > 1 && companies.ExistCompany(user.CompanyId ?? ""))
                {
                    OrgCompanyViewModel company = null;
                    // Linear scan over the company nodes already added; if several share the id,
                    // the last match is used.
                    foreach (object item in model.Children)
                    {
                        if (((OrgCompanyViewModel)item).DeptId.Equals(user.CompanyId))
                            company = (OrgCompanyViewModel)item;
                    }
                    if (company == null)
                    {
                        company = new OrgCompanyViewModel();
                        company.DeptId = user.CompanyId;
                        company.CompanyId = user.CompanyId;
                        // GetCompanyInfo is reached only after ExistCompany succeeded for this id.
                        company.DepartmentName = companies.GetCompanyInfo(user.CompanyId).CompanyName;
                        company.IsExpanded = true;
                        model.Children.Add(company);
                    }
                    // Grouped favorites sit one level below their company node, so depth is 1 and
                    // the company id serves as the parent.
                    fav.depth = 1;
                    fav.parentDeptId = user.CompanyId;
                    company.Children.Add(fav);
                }
                else if (companies.GetValidCompaniesCount() <= 1)
                {
                    // With one valid company or none, favorites form a flat list at the top of the
                    // tree.
                    model.Children.Add(fav);
                }
            }
            model.totalCount = model.Children.Count;
            return model;
        }

        /// <summary>
        /// 조직도: 조직도를 쓰는 회사가 둘 이상이면 회사(OrgCompanyViewModel)별, 아니면 회사의 최상위 부서부터.
        /// firstDeptId 까지의 경로를 펼치고 그 부서를 선택한다 (조직도 펼침 설정 UseOrgUnfoldConfig 이면 모두 펼침).
        /// </summary>
        private object MakeOrganizationModel(OrganizationSqliteData data, string firstDeptId, string companyId)
        {
            OrganizationModel model = new OrganizationModel();
            CompanyGroup companies = ApplicationCommonData.data.GroupCompany;
            // selectCompanies rows are read as [id, name]. A company must exist in the group. A
            // non-empty companyId bypasses the UserUseOrg flag, so a named company is shown even
            // when it has the tree turned off.
            List<string[]> useOrgCompanies = data.selectCompanies(companyId).FindAll(
                c => companies.ExistCompany(c[0]) && (companies.GetCompanyInfo(c[0]).UserUseOrg || !string.IsNullOrEmpty(companyId)));
            // Companies appear in ascending sortOrder from the group config, not in query order.
            useOrgCompanies.Sort((a, b) => companies.GetCompanyInfo(a[0]).sortOrder.CompareTo(companies.GetCompanyInfo(b[0]).sortOrder));

            foreach (string[] company in useOrgCompanies)
            {
                // The count is taken after filtering, so one usable company skips the company
                // node, and its top departments sit at depth 0 and are always expanded.
                if (useOrgCompanies.Count > 1)
                {
                    OrgCompanyViewModel companyViewModel = new OrgCompanyViewModel();
                    companyViewModel.DeptId = company[0];
                    companyViewModel.CompanyId = company[0];
                    companyViewModel.DepartmentName = company[1];
                    // A company node starts expanded only when firstDeptId lies somewhere beneath
                    // it. Its departments start at depth 1.
                    companyViewModel.IsExpanded = AddOrganizationChildren(data, companyViewModel.Children, company[0], company[0], 1, firstDeptId);
                    model.Children.Add(companyViewModel);
                }
                else
                {
                    AddOrganizationChildren(data, model.Children, company[0], company[0], 0, firstDeptId);
                }
            }
            model.totalCount = model.Children.Count;
            return model;
        }

        /// <summary>
        /// Depth-first recursion: for each child department it recurses first, then decides
        /// selection and expansion, then appends members after all departments. It returns true
        /// when firstDeptId is a department at this level or below. Each department costs one
        /// selectChildDepts and one selectChildMembers query.
        /// </summary>
        private bool AddOrganizationChildren(OrganizationSqliteData data, CompositeCollection children, string parentId, string companyId, int depth, string firstDeptId)
        {
            bool hasFirstDept = false;
            foreach (string[] dept in data.selectChildDepts(parentId, companyId))
            {
                OrgaDepartmentViewModel deptViewModel = new OrgaDepartmentViewModel();
                deptViewModel.DeptId = dept[0];
                deptViewModel.DepartmentName = dept[1];
                deptViewModel.DeptEmail = dept[2];
                deptViewModel.CompanyId = companyId;
                deptViewModel.depth = depth;
                // Recursing before setting the flags lets isPath report whether firstDeptId is a
                // descendant. For D1 > D2 > D3 with firstDeptId D3, D3 is selected, and D2 and D1
                // get isPath true and open.
                bool isPath = AddOrganizationChildren(data, deptViewModel.Children, dept[0], companyId, depth + 1, firstDeptId);
                deptViewModel.IsSelected = dept[0].Equals(firstDeptId);
                // A department is open when it is on the path to the selected one, is itself
                // selected, is top level, or the unfold policy opens all.
                deptViewModel.IsExpanded = isPath || deptViewModel.IsSelected || depth == 0 || ApplicationCommonData.data.functionPolicy.UseOrgUnfoldConfig;
                // Once set, the flag stays true for the rest of the loop, so any child on the path
                // marks this whole level.
                hasFirstDept = hasFirstDept || isPath || deptViewModel.IsSelected;
                children.Add(deptViewModel);
            }

            foreach (string userId in data.selectChildMembers(parentId, companyId))
            {
                // The tree uses the user object cached in UsersInfoMap. Member ids missing from
                // that map are dropped without error.
                UserInfoModel user = UsersInfoMap.Instance().usersInfoMap[userId] as UserInfoModel;
                if (user == null) continue;
                OrgaPersonViewModel person = new OrgaPersonViewModel();
                person.UserInfo = user;
                // People record the department they were listed under, and share that department's
                // child depth.
                person.parentDeptId = parentId;
                person.depth = depth;
                children.Add(person);
            }
            return hasFirstDept;
        }

        /// <summary>
        /// Builds a flat result list with no company or department nodes. Ids with no entry in
        /// UsersInfoMap are skipped, so totalCount can be lower than the number of ids returned by
        /// searchMembers.
        /// </summary>
        private object MakeSearchModel(OrganizationSqliteData data, string searchText, string companyId)
        {
            OrganizationModel model = new OrganizationModel();
            foreach (string userId in data.searchMembers(searchText, companyId))
            {
                UserInfoModel user = UsersInfoMap.Instance().usersInfoMap[userId] as UserInfoModel;
                if (user == null) continue;
                SearchOrgaPersonViewModel person = new SearchOrgaPersonViewModel();
                person.UserInfo = user;
                model.Children.Add(person);
            }
            model.totalCount = model.Children.Count;
            return model;
        }
    }
}
