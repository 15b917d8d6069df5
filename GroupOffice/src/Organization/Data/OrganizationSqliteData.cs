/*
 * Local SQLite store for organization data: departments, members, department relations, favorite
 * users and domain codes. Writes bind positional '?' parameters through MakeCommand, and each sync
 * runs in one transaction that applies server rows per company as upserts or deletions. Reads turn
 * every column into a string and either return the rows or build user models. loadUserInfoMap
 * fills the shared user map that other windows read. Relation rows store 0 in the unused child
 * column, so queries tell department children from member children by which column is non-zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using GroupOffice.Common;
using GroupOffice.Common.Sqlite;
using GroupOffice.Config;
using GroupOffice.Define;
using GroupOffice.Organization.Model;
using GroupOffice.Organization.TransObject;
using GroupOffice.Util;

namespace GroupOffice.Organization.Data
{
    /// <summary>
    /// 조직도(부서, 사용자, 관계, 즐겨찾기, 직위코드) 로컬 DB
    /// </summary>
    class OrganizationSqliteData : SqliteData
    {
        /// <summary>
        /// Tables cleared all at once by deleteAllTable and per company by deleteCompanyData.
        /// </summary>
        private static readonly string[] ORG_TABLES = { TABLE_DEPARTMENT, TABLE_MEMBER, TABLE_RELATION, TABLE_FAVORITE_USER, TABLE_DOMAIN_CODES };

        public OrganizationSqliteData()
        {
            // The connection opened by the base class is shared by every command here.
            SetConnection();
        }

        private SQLiteCommand MakeCommand(string query, object[] args)
        {
            SQLiteCommand cmd = mConnection.CreateCommand();
            cmd.CommandText = query;
            // Arguments bind in order to the '?' placeholders, and null becomes DBNull so it is
            // stored as SQL NULL.
            foreach (object arg in args)
            {
                SQLiteParameter param = cmd.CreateParameter();
                param.Value = arg ?? DBNull.Value;
                cmd.Parameters.Add(param);
            }
            return cmd;
        }

        private int Execute(string query, params object[] args)
        {
            return MakeCommand(query, args).ExecuteNonQuery();
        }

        /// <summary>
        /// Every value becomes a string, and NULL becomes "" because DBNull.ToString returns an
        /// empty string; later checks such as row[i] != "" rely on this.
        /// </summary>
        private List<string[]> Query(string query, params object[] args)
        {
            List<string[]> rows = new List<string[]>();
            using (SQLiteDataReader reader = MakeCommand(query, args).ExecuteReader())
            {
                while (reader.Read())
                {
                    string[] row = new string[reader.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                        row[i] = reader.GetValue(i).ToString();
                    rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>
        /// "true" in any case or "1" counts as true; null, "0", "false" and anything else count as
        /// false.
        /// </summary>
        private static bool IsTrue(string value)
        {
            return "true".Equals(value, StringComparison.OrdinalIgnoreCase) || "1".Equals(value);
        }

        public int deleteAllTable()
        {
            int result = 0;
            // All tables are emptied in one transaction, and the result is the total number of
            // deleted rows.
            using (SQLiteTransaction transaction = mConnection.BeginTransaction())
            {
                foreach (string table in ORG_TABLES)
                    result += Execute("DELETE FROM " + table);
                transaction.Commit();
            }
            return result;
        }

        public int deleteTable(string table, string companyId)
        {
            // The table name is concatenated into the SQL, so it must be one of the class's table
            // constants; only the company id is a parameter.
            return Execute("DELETE FROM " + table + " WHERE companyid=?", companyId);
        }

        public int syncDepartment(List<DepartmentData> data, string companyId)
        {
            int result = 0;
            using (SQLiteTransaction transaction = mConnection.BeginTransaction())
            {
                foreach (DepartmentData item in data)
                {
                    // A non-empty deletedAt removes the department for this company; otherwise the
                    // row is inserted or replaced with isCompany 0.
                    if (!string.IsNullOrEmpty(item.deletedAt))
                        result += Execute("DELETE FROM " + TABLE_DEPARTMENT + " WHERE id=? AND companyid=?", item.id, companyId);
                    else
                        result += Execute("INSERT OR REPLACE INTO " + TABLE_DEPARTMENT + " (id, name, searchName, email, isCompany, sortOrder, companyid) VALUES (?, ?, ?, ?, 0, ?, ?)",
                            item.id, item.name, item.searchName, item.email, item.sortOrder, companyId);
                }
                transaction.Commit();
            }
            Logger.writeInfo("OrganizationSqliteData/syncDepartment companyId=" + companyId + ", result=" + result);
            return result;
        }

        public int syncUsers(List<UsersData> data, string companyId)
        {
            int result = 0;
            using (SQLiteTransaction transaction = mConnection.BeginTransaction())
            {
                foreach (UsersData item in data)
                {
                    // Deletions match on mem_id alone, while inserts tag the row with companyId.
                    if (!string.IsNullOrEmpty(item.deletedAt))
                        result += Execute("DELETE FROM " + TABLE_MEMBER + " WHERE mem_id=?", item.userId);
                    else
                        result += Execute("INSERT OR REPLACE INTO " + TABLE_MEMBER + " (mem_id, repId, name, searchName, email, position, positionId, grade, gradeId, employeeNumber, mobileNo, directTel, repTel, fax, job, selfInfo, birthday, anniversary, thumbnail, customFieldA, customFieldB, customFieldC, customFieldD, customFieldE, companyid)" +
                            " VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
                            item.userId, item.repId, item.name, item.searchName, item.email, item.position, item.positionId, item.grade, item.gradeId, item.employeeNumber,
                            item.mobileNo, item.directTel, item.repTel, item.fax, item.job, item.selfInfo, item.birthday, item.anniversary, item.thumbnail,
                            item.customFieldA, item.customFieldB, item.customFieldC, item.customFieldD, item.customFieldE, companyId);
                }
                transaction.Commit();
            }
            Logger.writeInfo("OrganizationSqliteData/syncUsers companyId=" + companyId + ", result=" + result);
            return result;
        }

        /// <summary>
        /// 부서(parent_id)별 하위 부서(child_depts_id)와 부서원(child_member_id) 관계. 루트 부서는 회사(parent_id=companyId) 아래에 둔다.
        /// </summary>
        public int syncRelation(List<RelationData> data, string companyId)
        {
            int result = 0;
            // Twelve columns in a fixed order. The rows below differ in which child column is 0
            // and which sort column receives sortOrder.
            string query = "INSERT OR REPLACE INTO " + TABLE_RELATION + " (parent_id, child_depts_id, child_member_id, duty_id, duty_name, member_type, child_dept_sortFlag, sortOrder, child_dept_sort, child_mem_sort, isCompany, companyid)" +
                " VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";
            using (SQLiteTransaction transaction = mConnection.BeginTransaction())
            {
                foreach (RelationData item in data)
                {
                    // A root entry adds a row under the company. E.g. relation id D1 in company C
                    // gives (parent C, child dept D1, member 0, isCompany 1), which
                    // selectChildDepts(C, C) then finds.
                    if (IsTrue(item.root))
                        result += Execute(query, companyId, item.id, 0, null, null, null, IsTrue(item.sortFlag) ? 1 : 0, item.sortOrder, item.sortOrder, 0, 1, companyId);

                    // A null department or member list counts as empty. Deleted children are
                    // skipped, so no row is written for them.
                    foreach (DeptsData dept in item.depts ?? new List<DeptsData>())
                    {
                        if (!string.IsNullOrEmpty(dept.deletedAt)) continue;
                        // Department child rows copy sortOrder into child_dept_sort and leave
                        // child_mem_sort 0.
                        result += Execute(query, item.id, dept.id, 0, null, null, null, IsTrue(dept.sortFlag) ? 1 : 0, dept.sortOrder, dept.sortOrder, 0, 0, companyId);
                    }

                    foreach (DeptMembersData member in item.deptMembers ?? new List<DeptMembersData>())
                    {
                        if (!string.IsNullOrEmpty(member.deletedAt)) continue;
                        // Member child rows keep the duty and member type, set child_dept_sort to
                        // 0 and copy sortOrder into child_mem_sort.
                        result += Execute(query, item.id, 0, member.userId, member.dutyId, member.dutyName, member.memberType, 0, member.sortOrder, 0, member.sortOrder, 0, companyId);
                    }
                }
                transaction.Commit();
            }
            Logger.writeInfo("OrganizationSqliteData/syncRelation companyId=" + companyId + ", result=" + result);
            return result;
        }

        /// <summary>
        /// 서버 positions(직위) -> grade, grades(직급) -> position, duties(직책) -> duty (DomainCodeTO 주석 기준)
        /// </summary>
        public int syncDomainCodes(DomainCode data, string companyId)
        {
            int result = 0;
            using (SQLiteTransaction transaction = mConnection.BeginTransaction())
            {
                // The company's codes are wiped and rewritten inside the same transaction, so an
                // exception before Commit leaves the old codes in place.
                deleteTable(TABLE_DOMAIN_CODES, companyId);
                result += insertDomainCodes(data.positions, "grade", companyId);
                result += insertDomainCodes(data.grades, "position", companyId);
                result += insertDomainCodes(data.duties, "duty", companyId);
                transaction.Commit();
            }
            return result;
        }

        private int insertDomainCodes(List<DomainCodeData> codes, string codeType, string companyId)
        {
            int result = 0;
            // A null list inserts nothing. The list index becomes sortOrder, so the server order
            // is kept when selectDomainCodes sorts by it.
            for (int i = 0; codes != null && i < codes.Count; i++)
            {
                result += Execute("INSERT OR REPLACE INTO " + TABLE_DOMAIN_CODES + " (id, code, name, codeType, sortOrder, companyid) VALUES (?, ?, ?, ?, ?, ?)",
                    codes[i].id, codes[i].code, codes[i].name, codeType, i, companyId);
            }
            return result;
        }

        /// <summary>
        /// 더 이상 속하지 않는 회사의 조직도 데이터 삭제
        /// </summary>
        public int deleteCompanyData(List<CompanyConfigInfo> companies)
        {
            int result = 0;
            using (SQLiteTransaction transaction = mConnection.BeginTransaction())
            {
                // Every organization table loses its rows for each listed company; the caller
                // decides which companies are listed.
                foreach (CompanyConfigInfo company in companies)
                {
                    foreach (string table in ORG_TABLES)
                        result += deleteTable(table, company.CompanyId);
                }
                transaction.Commit();
            }
            return result;
        }

        public int insertFavorite(List<FavoriteUserData> data)
        {
            int result = 0;
            using (SQLiteTransaction transaction = mConnection.BeginTransaction())
            {
                // Clears the favorites of every company first, so the table ends up matching data
                // exactly, and null data leaves it empty. The result counts inserts only.
                Execute("DELETE FROM " + TABLE_FAVORITE_USER);
                foreach (FavoriteUserData item in data ?? new List<FavoriteUserData>())
                {
                    result += Execute("INSERT INTO " + TABLE_FAVORITE_USER + " (id, name, email, position, thumbnail, companyid) VALUES (?, ?, ?, ?, ?, ?)",
                        item.id, item.name, item.email, item.position, item.thumbnail, item.companyId);
                }
                transaction.Commit();
            }
            return result;
        }

        public int addFavorite(string userId)
        {
            // Deleting first keeps one favorite row per user. If the user is not in the member
            // table, nothing is inserted and 0 is returned.
            deleteFavorite(userId);
            return Execute("INSERT INTO " + TABLE_FAVORITE_USER + " (id, name, email, position, thumbnail, companyid)" +
                " SELECT mem_id, name, email, position, thumbnail, companyid FROM " + TABLE_MEMBER + " WHERE mem_id=?", userId);
        }

        public int deleteFavorite(string userId)
        {
            return Execute("DELETE FROM " + TABLE_FAVORITE_USER + " WHERE id=?", userId);
        }

        public string getMemberCompany(string userId)
        {
            List<string[]> rows = Query("SELECT companyid FROM " + TABLE_MEMBER + " WHERE mem_id=?", userId);
            // Returns "" when the user is not found.
            return rows.Count > 0 ? rows[0][0] : "";
        }

        /// <summary>
        /// 회사 루트(isCompany=1) 부서 생성
        /// </summary>
        public int makeSiteRootOrg(string companyId, string companyName)
        {
            // The company root uses the company id as its own department id. That id is also the
            // parent id of the root relation rows written by syncRelation.
            return Execute("INSERT OR REPLACE INTO " + TABLE_DEPARTMENT + " (id, name, isCompany, companyid, useOrg) VALUES (?, ?, 1, ?, 1)",
                companyId, companyName, companyId);
        }

        /// <summary>
        /// member, relation, favorite_user 로 UsersInfoMap 을 채운다 (이미 있는 사용자는 접속상태를 유지한 채 갱신)
        /// </summary>
        public int loadUserInfoMap(Hashtable map)
        {
            Dictionary<string, List<UserInfoDeptsModel>> depts = new Dictionary<string, List<UserInfoDeptsModel>>();
            // Collects department memberships per member, so a member in two departments gets two
            // entries.
            foreach (string[] row in Query("SELECT child_member_id, parent_id, member_type FROM " + TABLE_RELATION + " WHERE child_member_id<>0"))
            {
                if (!depts.ContainsKey(row[0]))
                    depts[row[0]] = new List<UserInfoDeptsModel>();
                depts[row[0]].Add(new UserInfoDeptsModel { DepartmentId = row[1], MemberType = row[2] });
            }

            List<string[]> favorites = Query("SELECT id FROM " + TABLE_FAVORITE_USER);
            List<string[]> rows = Query("SELECT mem_id, repId, name, position, thumbnail, email, companyid FROM " + TABLE_MEMBER);
            foreach (string[] row in rows)
            {
                // Existing models are updated in place, so fields not set below keep their values
                // and references held elsewhere see the changes.
                UserInfoModel user = map[row[0]] as UserInfoModel;
                if (user == null)
                {
                    user = new UserInfoModel();
                    map[row[0]] = user;
                }
                user.UserId = row[0];
                user.RepId = row[1];
                user.Name = row[2];
                user.Position = row[3];
                user.Thumbnail = row[4];
                user.Email = row[5];
                user.CompanyId = row[6];
                // Members without relation rows get an empty list, not null.
                user.Depts = depts.ContainsKey(row[0]) ? depts[row[0]] : new List<UserInfoDeptsModel>();
                // The favorite ids are scanned linearly for each member.
                user.FavoriteFlag = favorites.Exists(f => f[0].Equals(row[0])) ? FavoriteStatusType.On : FavoriteStatusType.Off;
            }
            // Returns the number of member rows read, not the number of new map entries.
            return rows.Count;
        }

        /// <summary>
        /// 즐겨찾기 사용자 (이름순). UsersInfoMap 에 없는 사용자는 favorite_user 값으로 만든다.
        /// </summary>
        public List<UserInfoModel> selectFavoriteUsers(Hashtable map)
        {
            List<UserInfoModel> users = new List<UserInfoModel>();
            foreach (string[] row in Query("SELECT id, name, email, position, thumbnail, companyid FROM " + TABLE_FAVORITE_USER + " ORDER BY name"))
            {
                // Map models are reused and marked as favorite, so this call also changes the
                // shared model's FavoriteFlag.
                UserInfoModel user = map[row[0]] as UserInfoModel ??
                    new UserInfoModel { UserId = row[0], Name = row[1], Email = row[2], Position = row[3], Thumbnail = row[4], CompanyId = row[5] };
                user.FavoriteFlag = FavoriteStatusType.On;
                users.Add(user);
            }
            return users;
        }

        /// <summary>
        /// 회사 루트 (id, name). companyId 가 비어 있으면 모든 회사
        /// </summary>
        public List<string[]> selectCompanies(string companyId)
        {
            // An empty or null companyId makes "?=''" true and turns off the filter. The id is
            // passed twice because each '?' binds its own argument.
            return Query("SELECT id, name FROM " + TABLE_DEPARTMENT + " WHERE isCompany=1 AND (?='' OR companyid=?) ORDER BY id", companyId ?? "", companyId ?? "");
        }

        /// <summary>
        /// 하위 부서 (id, name, email), 관계 정렬순
        /// </summary>
        public List<string[]> selectChildDepts(string parentId, string companyId)
        {
            // Joins on id and company, and excludes member rows (child 0) and any department
            // listed as its own child. Results are sorted by relation order, then by name.
            return Query("SELECT d.id, d.name, d.email FROM " + TABLE_RELATION + " r JOIN " + TABLE_DEPARTMENT + " d ON d.id=r.child_depts_id AND d.companyid=r.companyid" +
                " WHERE r.parent_id=? AND r.companyid=? AND r.child_depts_id<>0 AND r.child_depts_id<>r.parent_id ORDER BY r.child_dept_sort, d.name", parentId, companyId);
        }

        /// <summary>
        /// 부서원 아이디, 관계 정렬순 다음 이름순
        /// </summary>
        public List<string> selectChildMembers(string deptId, string companyId)
        {
            // Members with no member-table row drop out of the join.
            return Query("SELECT m.mem_id FROM " + TABLE_RELATION + " r JOIN " + TABLE_MEMBER + " m ON m.mem_id=r.child_member_id" +
                " WHERE r.parent_id=? AND r.companyid=? AND r.child_member_id<>0 ORDER BY r.child_mem_sort, m.name", deptId, companyId)
                .ConvertAll(row => row[0]);
        }

        /// <summary>
        /// 이름 또는 검색이름이 검색어(초성 포함)와 맞는 사용자 아이디 (이름순). companyId 가 비어 있으면 모든 회사
        /// </summary>
        public List<string> searchMembers(string searchText, string companyId)
        {
            List<string> result = new List<string>();
            // All candidates are fetched in name order and filtered in memory, so the result stays
            // in name order.
            foreach (string[] row in Query("SELECT mem_id, name, searchName FROM " + TABLE_MEMBER + " WHERE (?='' OR companyid=?) ORDER BY name", companyId ?? "", companyId ?? ""))
            {
                // A match on either the name or the search name is enough.
                if (ChoSungSearch.isMatchSearchWord(row[1], searchText) || ChoSungSearch.isMatchSearchWord(row[2], searchText))
                    result.Add(row[0]);
            }
            return result;
        }

        /// <summary>
        /// 프로필에 보일 항목 (라벨, 값): 회사에서 고른 항목(ProfileVisibleItems, 쉼표 구분) 순서대로, 값이 있는 것만.
        /// 열은 POSSBLE_VISIBLE_ITEMS 순서, 직책(duty)은 관계의 duty_name
        /// </summary>
        public List<string[]> selectProfileItems(string userId, string visibleItems)
        {
            List<string[]> items = new List<string[]>();
            // The subquery gives the first non-empty duty_name among the user's relation rows. A
            // user id not in the member table gives no row and an empty result.
            foreach (string[] row in Query("SELECT m.grade, (SELECT r.duty_name FROM " + TABLE_RELATION + " r WHERE r.child_member_id=m.mem_id AND r.duty_name<>''), m.job, m.directTel," +
                " m.mobileNo, m.repTel, m.fax, m.selfInfo, m.birthday, m.anniversary FROM " + TABLE_MEMBER + " m WHERE m.mem_id=?", userId))
            {
                // Output follows the order of visibleItems; a null value becomes one empty name.
                foreach (string item in (visibleItems ?? "").Split(','))
                {
                    // The item's position in POSSBLE_VISIBLE_ITEMS is used directly as the column
                    // index, e.g. index 2 reads m.job. Names not in that array give -1 and are
                    // skipped, as are empty or NULL values.
                    int i = Array.IndexOf(ProfileVisibleItemManager.POSSBLE_VISIBLE_ITEMS, item);
                    if (i > -1 && row[i] != "")
                        items.Add(new string[] { ProfileVisibleItemManager.POSSBLE_ITEM_NAMES[item].ToString(), row[i] });
                }
            }
            return items;
        }

        public List<DomainCodeViewModel> selectDomainCodes(string codeType, string companyId)
        {
            // codeType is lowercased to match the values written by syncDomainCodes, and rows come
            // back in their stored sortOrder.
            return Query("SELECT id, code, name FROM " + TABLE_DOMAIN_CODES + " WHERE codeType=? AND companyid=? ORDER BY sortOrder", codeType.ToLower(), companyId)
                .ConvertAll(row => new DomainCodeViewModel { id = row[0], code = row[1], name = row[2] });
        }
    }
}
