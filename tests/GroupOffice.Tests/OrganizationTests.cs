/*
 * Each test's constructor scripts the local server by URL suffix and builds company "1" named 다우
 * for user "7". It also runs SqliteData.CheckDatabaseVersion and empties the shared UsersInfoMap.
 * MemberSync then runs LoginWorker's member sync, which must succeed, so that the canned
 * department, user, relation, position and favorite replies reach SQLite and the user map. The
 * tests read that state back through OrganizationSqliteData, or call OrganizationSqliteTask
 * methods through Commands.Sqlite. Together they cover the department tree, search by name, by
 * initial consonants or by Latin name, profile items in the company's chosen order, and local
 * favorites. The last test needs no sync: it checks only the requests FavoriteWorker sends.
 */
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Common.Sqlite;
using GroupOffice.Define;
using GroupOffice.Login.Worker;
using GroupOffice.Organization.Data;
using GroupOffice.Organization.Model;
using GroupOffice.Organization.TransObject;
using GroupOffice.Organization.Worker;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace GroupOffice.Tests
{
    // The org chart is synced by LoginWorker from a local HttpListener into SQLite. The pages' queries return WPF
    // collections (PresentationFramework, absent under Mono), so the tree and search are read back through
    // OrganizationSqliteData, the queries OrganizationSqliteTask builds them from.
    [Collection("server settings")]
    public class OrganizationTests : WithLocalServer
    {
        /// <summary>
        /// This is a JSON member, not a whole body. It is spliced in after "{" so that every canned
        /// reply carries the success code.
        /// </summary>
        private static readonly string OK = "\"code\":\"" + GOExCode.SUCCESS + "\"";
        /// <summary>
        /// GET replies are keyed by the UrlManager path of each endpoint, and lastPage true marks
        /// each paged reply as the only page. The relation reply makes 11 the root, with child
        /// department 10 and member 102. It puts 101 in department 10 with member type 2 and duty
        /// 파트장. The tests below assert exactly this tree.
        /// </summary>
        private readonly Dictionary<string, string> mReplies = new Dictionary<string, string>
        {
            { UrlManager.URL_DEPARTMENT, "{" + OK + ",\"date\":\"20261211\",\"page\":{\"lastPage\":\"true\"},\"data\":[" +
                "{\"id\":\"11\",\"name\":\"본부\",\"searchName\":\"본부\",\"sortOrder\":\"0\"}," +
                "{\"id\":\"10\",\"name\":\"개발팀\",\"searchName\":\"개발팀\",\"email\":\"dev@go.local\",\"sortOrder\":\"1\"}]}" },
            { UrlManager.URL_USERS, "{" + OK + ",\"date\":\"20261211\",\"page\":{\"lastPage\":\"true\"},\"data\":[" +
                "{\"userId\":\"101\",\"repId\":\"101\",\"name\":\"홍길동\",\"searchName\":\"홍길동\",\"position\":\"과장\",\"mobileNo\":\"010-1234-5678\",\"directTel\":\"02-123-4567\",\"job\":\"배포\"}," +
                "{\"userId\":\"102\",\"repId\":\"102\",\"name\":\"김철수\",\"searchName\":\"Kim Cheolsu\",\"position\":\"부장\"}]}" },
            { UrlManager.URL_RELATION_ORG, "{" + OK + ",\"date\":\"20261211\",\"page\":{\"lastPage\":\"true\"},\"extParameter\":{},\"data\":[" +
                "{\"id\":\"11\",\"root\":\"true\",\"sortFlag\":\"false\",\"sortOrder\":\"0\",\"depts\":[{\"id\":\"10\",\"sortOrder\":\"1\"}]," +
                "\"deptMembers\":[{\"userId\":\"102\",\"memberType\":\"0\",\"sortOrder\":\"1\"}]}," +
                "{\"id\":\"10\",\"root\":\"false\",\"depts\":[],\"deptMembers\":[{\"userId\":\"101\",\"memberType\":\"2\",\"dutyName\":\"파트장\",\"sortOrder\":\"1\"}]}]}" },
            { UrlManager.URL_POSITION_LIST, "{" + OK + ",\"data\":{\"companyId\":\"1\",\"positions\":[],\"grades\":[{\"id\":\"501\",\"name\":\"과장\"}],\"duties\":[]}}" },
            { UrlManager.URL_PROFILE_VISIBLE_ITEMS, "{" + OK + ",\"data\":{\"allowed\":\"true\",\"visibleProfileItems\":\"\"}}" },
            { UrlManager.URL_USER_FAVORITE, "{" + OK + ",\"page\":{\"lastPage\":\"true\"},\"data\":[{\"id\":\"102\",\"name\":\"김철수\",\"companyId\":\"1\"}]}" },
            { UrlManager.URL_APNS_TOKENS, "{" + OK + ",\"data\":[]}" },
        };

        public OrganizationTests()
        {
            mServer.Reply = (req) =>
            {
                // A request takes the longest key its path ends with, so a key that is also the
                // suffix of a longer key cannot take that key's reply.
                string key = mReplies.Keys.Where(k => req.Path.EndsWith(k)).OrderByDescending(k => k.Length).FirstOrDefault();
                // Non-GET requests, such as the favorite POST and DELETE, and paths that match no
                // key get a generic success body with a one-item data array.
                return req.Method == "GET" && key != null ? mReplies[key] : "{" + OK + ",\"data\":[{\"id\":\"\",\"name\":\"홍길동\",\"companyId\":\"1\"}]}";
            };
            // Company "1" must be in the company configs, be the current company and be rebuilt in
            // GroupCompany. selectCompanies later expects exactly id 1 with the name 다우.
            ApplicationConfigData.GetConfig().SetCompanyConfigs(new List<CompanyConfigInfo> { new CompanyConfigInfo { CompanyId = "1" } });
            ApplicationCommonData.data.CurruntCompany.CompanyId = "1";
            // After clearCompanies, GetCompanyInfo("1") hands back the entry whose fields are set
            // below, with org use and PC messenger access switched on.
            ApplicationCommonData.data.GroupCompany.clearCompanies();
            CompanyInfo company = ApplicationCommonData.data.GroupCompany.GetCompanyInfo("1");
            company.CompanyId = "1";
            company.CompanyName = "다우";
            company.UserId = "7";
            company.UserUseOrg = true;
            company.UserPcMessengerAccessible = true;

            new SqliteData().CheckDatabaseVersion();
            // The user map is shared program state, so users left from an earlier test are cleared
            // before they can satisfy this test's asserts.
            UsersInfoMap.Instance().usersInfoMap.Clear();
        }

        /// <summary>
        /// Every test that reads synced data calls this first. It fails at once if the sync's code
        /// is not SUCCESS.
        /// </summary>
        private void MemberSync()
        {
            LoginWorker worker = new LoginWorker();
            CommandResultTO result = Commands.Run(worker, worker.MemberSyncCommand);
            Assert.Equal(GOExCode.SUCCESS, result.code);
            Assert.IsType<ApnsUsersTO>(result.obj); // the whole chain ran, to the last step before MakeSiteRootOrg
        }

        /// <summary>
        /// Returns the favorite user ids the database holds now, read through selectFavoriteUsers
        /// with the current UsersInfoMap. The connection is closed before the ids are returned.
        /// </summary>
        private static List<string> FavoriteIds()
        {
            OrganizationSqliteData data = new OrganizationSqliteData();
            List<string> ids = data.selectFavoriteUsers(UsersInfoMap.Instance().usersInfoMap).Select(u => u.UserId).ToList();
            data.Close();
            return ids;
        }

        [Fact]
        public void MemberSyncStoresTheServersPagesAsCompanyDepartmentPersonTree()
        {
            MemberSync();

            OrganizationSqliteData data = new OrganizationSqliteData();
            // Rows come back as string arrays of id and name; "" as the argument still returns
            // company 1.
            Assert.Equal(new[] { "1", "다우" }, data.selectCompanies("").Single());
            // The company id "1" is the parent of root department 11. Only id and name are
            // compared for 11, which has no email in the reply.
            string[] root = data.selectChildDepts("1", "1").Single();
            Assert.Equal(new[] { "11", "본부" }, root.Take(2));
            Assert.Equal(new[] { "102" }, data.selectChildMembers("11", "1"));
            // Department 10's row also carries the email from the department reply as its third
            // column.
            Assert.Equal(new[] { "10", "개발팀", "dev@go.local" }, data.selectChildDepts("11", "1").Single());
            Assert.Equal(new[] { "101" }, data.selectChildMembers("10", "1"));
            Assert.Empty(data.selectChildDepts("10", "1"));
            // Grade 501, named 과장, is read back as a POSITION domain code for company 1.
            Assert.Equal("과장", data.selectDomainCodes("POSITION", "1").Single().name);
            data.Close();

            UserInfoModel hong = (UserInfoModel)UsersInfoMap.Instance().usersInfoMap["101"];
            Assert.Equal("홍길동", hong.Name);
            Assert.Equal("1", hong.CompanyId);
            // Member type "2" from the relation reply is kept on 101's membership of department
            // 10.
            Assert.Equal("2", hong.Depts.Single(d => d.DepartmentId == "10").MemberType);
            // Only 102 is in the favorite reply, so only 102's flag is On.
            Assert.Equal(FavoriteStatusType.Off, hong.FavoriteFlag);
            Assert.Equal(FavoriteStatusType.On, ((UserInfoModel)UsersInfoMap.Instance().usersInfoMap["102"]).FavoriteFlag);
            // GetMemberFromCompany returns the company id of user 101, which is "1".
            Assert.Equal("1", (string)Commands.Sqlite<OrganizationSqliteTask>(t => t.GetMemberFromCompany("101")));
        }

        [Fact]
        public void SearchFindsByNameInitialsOrLatinSearchNameButNotByAnUnrelatedString()
        {
            MemberSync();

            OrganizationSqliteData data = new OrganizationSqliteData();
            // A full name and the substring 길동 both find 101, and so do the initial consonants of
            // all three syllables.
            Assert.Equal(new[] { "101" }, data.searchMembers("홍길동", ""));
            Assert.Equal(new[] { "101" }, data.searchMembers("길동", ""));
            Assert.Equal(new[] { "101" }, data.searchMembers("ㅎㄱㄷ", ""));
            // ㄱㅊ matches the first two initials of 김철수 when company "1" is given. "kIM c" matches
            // the start of the Latin search name "Kim Cheolsu" despite the different case.
            Assert.Equal(new[] { "102" }, data.searchMembers("ㄱㅊ", "1"));
            Assert.Equal(new[] { "102" }, data.searchMembers("kIM c", ""));
            Assert.Empty(data.searchMembers("박영희", ""));
            // Initials that skip a syllable (ㅎㄷ) match nothing, and company "2" hides 101 even for
            // a matching query.
            Assert.Empty(data.searchMembers("ㅎㄷ", ""));
            Assert.Empty(data.searchMembers("ㅎㄱㄷ", "2"));
            data.Close();
        }

        [Fact]
        public void ProfileReadsTheSyncedUsersItemsThatHisCompanyChoseInThatOrder()
        {
            MemberSync();
            ApplicationConfigData.GetConfig().SetCompanyProfileVisibleItems("1", "mobileNo,duty,job"); // directTel is stored but hidden

            // Each row is a label and value pair, in the saved order: mobileNo, then duty (the
            // dutyName 파트장 from department 10), then job.
            List<string[]> items = (List<string[]>)Commands.Sqlite<OrganizationSqliteTask>(t => t.SelectProfileItems("101", "1"));
            Assert.Equal(new[] { new[] { "휴대 전화", "010-1234-5678" }, new[] { "직책", "파트장" }, new[] { "담당 업무", "배포" } }, items);
        }

        [Fact]
        public void AddAndDeleteFavoriteChangeWhatSelectFavoriteReads()
        {
            MemberSync();
            Assert.Equal(new[] { "102" }, FavoriteIds());

            Commands.Sqlite<OrganizationSqliteTask>(t => t.AddFavorite("101"));
            // The order of the two rows is not asserted; sorting descending gives 102, 101.
            Assert.Equal(new[] { "102", "101" }, FavoriteIds().OrderByDescending(id => id));

            Commands.Sqlite<OrganizationSqliteTask>(t => t.DeleteFavorite("102"));
            Assert.Equal(new[] { "101" }, FavoriteIds());
        }

        [Fact]
        public void FavoriteWorkerPostsAndDeletesTheUserOnTheServer()
        {
            FavoriteWorker add = new FavoriteWorker();
            // Each command gets its own worker, and both rely on the generic non-GET reply for
            // success.
            CommandResultTO added = Commands.Run(add, () => add.AddFavoriteUserCommand("101"));
            Assert.Equal(GOExCode.SUCCESS, added.code);
            Assert.Equal("101", ((AddFavoriteUserTO)added.obj).data[0].id);

            FavoriteWorker delete = new FavoriteWorker();
            CommandResultTO deleted = Commands.Run(delete, () => delete.DeleteFavoriteUserCommand("101"));
            Assert.Equal(GOExCode.SUCCESS, deleted.code);
            Assert.Equal("101", ((DeleteFavoriteUserTO)deleted.obj).ids.Single());

            // Exactly two requests are sent, both to URL_USER_FAVORITE, and each body carries the
            // id list ["101"].
            Assert.Equal(2, mServer.Requests.Count);
            Assert.StartsWith("POST " + UrlManager.URL_USER_FAVORITE, mServer.Requests[0].ToString());
            Assert.StartsWith("DELETE " + UrlManager.URL_USER_FAVORITE, mServer.Requests[1].ToString());
            Assert.All(mServer.Requests, r => Assert.Contains("\"ids\":[\"101\"]", r.Body));
        }
    }
}
