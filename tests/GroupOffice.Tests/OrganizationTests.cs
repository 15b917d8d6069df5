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
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace GroupOffice.Tests
{
    // The org chart is synced by LoginWorker from a local HttpListener into SQLite. The pages' queries return WPF
    // collections (PresentationFramework, absent under Mono), so the tree and search are read back through
    // OrganizationSqliteData, the queries OrganizationSqliteTask builds them from.
    [Collection("server settings")]
    public class OrganizationTests : IDisposable
    {
        private static readonly string OK = "\"code\":\"" + GOExCode.SUCCESS + "\"";
        private readonly HttpListener mListener = new HttpListener();
        private readonly List<string> mRequests = new List<string>();
        private readonly Dictionary<string, string> mReplies = new Dictionary<string, string>
        {
            { UrlManager.URL_DEPARTMENT, "{" + OK + ",\"date\":\"20261211\",\"page\":{\"lastPage\":\"true\"},\"data\":[" +
                "{\"id\":\"11\",\"name\":\"본부\",\"searchName\":\"본부\",\"sortOrder\":\"0\"}," +
                "{\"id\":\"10\",\"name\":\"개발팀\",\"searchName\":\"개발팀\",\"email\":\"dev@go.local\",\"sortOrder\":\"1\"}]}" },
            { UrlManager.URL_USERS, "{" + OK + ",\"date\":\"20261211\",\"page\":{\"lastPage\":\"true\"},\"data\":[" +
                "{\"userId\":\"101\",\"repId\":\"101\",\"name\":\"홍길동\",\"searchName\":\"홍길동\",\"position\":\"과장\"}," +
                "{\"userId\":\"102\",\"repId\":\"102\",\"name\":\"김철수\",\"searchName\":\"김철수\",\"position\":\"부장\"}]}" },
            { UrlManager.URL_RELATION_ORG, "{" + OK + ",\"date\":\"20261211\",\"page\":{\"lastPage\":\"true\"},\"extParameter\":{},\"data\":[" +
                "{\"id\":\"11\",\"root\":\"true\",\"sortFlag\":\"false\",\"sortOrder\":\"0\",\"depts\":[{\"id\":\"10\",\"sortOrder\":\"1\"}]," +
                "\"deptMembers\":[{\"userId\":\"102\",\"memberType\":\"0\",\"sortOrder\":\"1\"}]}," +
                "{\"id\":\"10\",\"root\":\"false\",\"depts\":[],\"deptMembers\":[{\"userId\":\"101\",\"memberType\":\"2\",\"sortOrder\":\"1\"}]}]}" },
            { UrlManager.URL_POSITION_LIST, "{" + OK + ",\"data\":{\"companyId\":\"1\",\"positions\":[],\"grades\":[{\"id\":\"501\",\"name\":\"과장\"}],\"duties\":[]}}" },
            { UrlManager.URL_PROFILE_VISIBLE_ITEMS, "{" + OK + ",\"data\":{\"allowed\":\"true\",\"visibleProfileItems\":\"\"}}" },
            { UrlManager.URL_USER_FAVORITE, "{" + OK + ",\"page\":{\"lastPage\":\"true\"},\"data\":[{\"id\":\"102\",\"name\":\"김철수\",\"companyId\":\"1\"}]}" },
            { UrlManager.URL_APNS_TOKENS, "{" + OK + ",\"data\":[]}" },
        };

        public OrganizationTests()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            mListener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            mListener.Start();
            new Thread(Serve) { IsBackground = true }.Start();

            ApplicationConfigData.GetConfig().SetInitProtocal("http");
            ApplicationConfigData.GetConfig().SetHost("127.0.0.1:" + port);
            ApplicationConfigData.GetConfig().SetHostContext("");

            ApplicationConfigData.GetConfig().SetCompanyConfigs(new List<CompanyConfigInfo> { new CompanyConfigInfo { CompanyId = "1" } });
            ApplicationCommonData.data.CurruntCompany.CompanyId = "1";
            ApplicationCommonData.data.GroupCompany.clearCompanies();
            CompanyInfo company = ApplicationCommonData.data.GroupCompany.GetCompanyInfo("1");
            company.CompanyId = "1";
            company.CompanyName = "다우";
            company.UserId = "7";
            company.UserUseOrg = true;
            company.UserPcMessengerAccessible = true;

            new SqliteData().CheckDatabaseVersion();
            UsersInfoMap.Instance().usersInfoMap.Clear();
        }

        public void Dispose()
        {
            mListener.Close();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext ctx = mListener.GetContext();
                    string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    lock (mRequests) { mRequests.Add(ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + " " + body); }
                    string path = ctx.Request.Url.AbsolutePath;
                    string key = mReplies.Keys.Where(k => path.EndsWith(k)).OrderByDescending(k => k.Length).FirstOrDefault();
                    string reply = ctx.Request.HttpMethod == "GET" && key != null ? mReplies[key]
                        : "{" + OK + ",\"data\":[{\"id\":\"\",\"name\":\"홍길동\",\"companyId\":\"1\"}]}";
                    byte[] bytes = Encoding.UTF8.GetBytes(reply);
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.ContentLength64 = bytes.Length;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
            }
            catch (Exception) { }
        }

        private static SqliteResultTO Task(Action<OrganizationSqliteTask> start)
        {
            object result = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            OrganizationSqliteTask task = new OrganizationSqliteTask();
            task.delegateTaskComplete += (r) => { result = r; done.Set(); };
            start(task);
            Assert.True(done.Wait(20000));
            SqliteResultTO srt = (SqliteResultTO)result;
            Assert.Equal(GOExCode.SUCCESS, srt.code);
            return srt;
        }

        private static CommandResultTO Run(WorkerBase worker, Action start)
        {
            CommandResultTO result = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            worker.CommandComplete += (r) => { result = r; done.Set(); };
            start();
            Assert.True(done.Wait(30000));
            return result;
        }

        private void MemberSync()
        {
            LoginWorker worker = new LoginWorker();
            CommandResultTO result = Run(worker, worker.MemberSyncCommand);
            Assert.Equal(GOExCode.SUCCESS, result.code);
            Assert.IsType<ApnsUsersTO>(result.obj); // the whole chain ran, to the last step before MakeSiteRootOrg
        }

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
            Assert.Equal(new[] { "1", "다우" }, data.selectCompanies("").Single());
            string[] root = data.selectChildDepts("1", "1").Single();
            Assert.Equal(new[] { "11", "본부" }, root.Take(2));
            Assert.Equal(new[] { "102" }, data.selectChildMembers("11", "1"));
            Assert.Equal(new[] { "10", "개발팀", "dev@go.local" }, data.selectChildDepts("11", "1").Single());
            Assert.Equal(new[] { "101" }, data.selectChildMembers("10", "1"));
            Assert.Empty(data.selectChildDepts("10", "1"));
            Assert.Equal("과장", data.selectDomainCodes("POSITION", "1").Single().name);
            data.Close();

            UserInfoModel hong = (UserInfoModel)UsersInfoMap.Instance().usersInfoMap["101"];
            Assert.Equal("홍길동", hong.Name);
            Assert.Equal("1", hong.CompanyId);
            Assert.Equal("2", hong.Depts.Single(d => d.DepartmentId == "10").MemberType);
            Assert.Equal(FavoriteStatusType.Off, hong.FavoriteFlag);
            Assert.Equal(FavoriteStatusType.On, ((UserInfoModel)UsersInfoMap.Instance().usersInfoMap["102"]).FavoriteFlag);
            Assert.Equal("1", (string)Task(t => t.GetMemberFromCompany("101")).obj);
        }

        [Fact]
        public void SearchFindsByFullNameAndByInitialsButNotByAnUnrelatedString()
        {
            MemberSync();

            OrganizationSqliteData data = new OrganizationSqliteData();
            Assert.Equal(new[] { "101" }, data.searchMembers("홍길동", ""));
            Assert.Equal(new[] { "101" }, data.searchMembers("ㅎㄱㄷ", ""));
            Assert.Equal(new[] { "102" }, data.searchMembers("ㄱㅊ", "1"));
            Assert.Empty(data.searchMembers("박영희", ""));
            Assert.Empty(data.searchMembers("ㅎㄱㄷ", "2"));
            data.Close();
        }

        [Fact]
        public void AddAndDeleteFavoriteChangeWhatSelectFavoriteReads()
        {
            MemberSync();
            Assert.Equal(new[] { "102" }, FavoriteIds());

            Task(t => t.AddFavorite("101"));
            Assert.Equal(new[] { "102", "101" }, FavoriteIds().OrderByDescending(id => id));

            Task(t => t.DeleteFavorite("102"));
            Assert.Equal(new[] { "101" }, FavoriteIds());
        }

        [Fact]
        public void FavoriteWorkerPostsAndDeletesTheUserOnTheServer()
        {
            FavoriteWorker add = new FavoriteWorker();
            CommandResultTO added = Run(add, () => add.AddFavoriteUserCommand("101"));
            Assert.Equal(GOExCode.SUCCESS, added.code);
            Assert.Equal("101", ((AddFavoriteUserTO)added.obj).data[0].id);

            FavoriteWorker delete = new FavoriteWorker();
            CommandResultTO deleted = Run(delete, () => delete.DeleteFavoriteUserCommand("101"));
            Assert.Equal(GOExCode.SUCCESS, deleted.code);
            Assert.Equal("101", ((DeleteFavoriteUserTO)deleted.obj).ids.Single());

            Assert.Equal(2, mRequests.Count);
            Assert.StartsWith("POST " + UrlManager.URL_USER_FAVORITE, mRequests[0]);
            Assert.StartsWith("DELETE " + UrlManager.URL_USER_FAVORITE, mRequests[1]);
            Assert.All(mRequests, r => Assert.Contains("\"ids\":[\"101\"]", r));
        }
    }
}
