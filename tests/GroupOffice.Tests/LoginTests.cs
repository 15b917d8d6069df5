/*
 * Tests login-related workers against a LocalServer whose answers are scripted per "METHOD path".
 * The cases cover the version check, password and OTP outcomes, re-login after an expired session,
 * the conflict check when another PC logs in, member sync with one failing request, and switching
 * company. Reply queues answers for a key; the server serves them in turn and gives a JSON 404 for
 * any key never queued. Each test checks the result code and, where it matters, the exact sequence
 * of recorded requests. Several tests change the static ApplicationCommonData and clear its
 * company list at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Common.Sqlite;
using GroupOffice.Login.TransObject;
using GroupOffice.Login.Worker;
using GroupOffice.Organization.Data;
using Xunit;

namespace GroupOffice.Tests
{
    // Login (issue 12) against a local groupware server. The settings file points the program at it: with the other
    // tests that do so, one at a time
    [Collection("server settings")]
    public class LoginTests : WithLocalServer
    {
        // "METHOD path" -> replies served in turn (the last one repeats)
        private readonly Dictionary<string, Queue<LocalServer.Response>> mReplies = new Dictionary<string, Queue<LocalServer.Response>>();

        public LoginTests()
        {
            // ApplicationCommonData is static, so http is set on every construction to keep the
            // program's URLs on plain http like the listener.
            ApplicationCommonData.data.IsHttps = false;
            mServer.Reply = (req) =>
            {
                Queue<LocalServer.Response> replies;
                // Keyed by method and path without the query string, so query parameters do not
                // affect matching.
                if (!mReplies.TryGetValue(req.Method + " " + req.Path, out replies))
                {
                    return new LocalServer.Response(404, "{\"code\":\"404\"}");
                }
                // The last queued answer repeats; earlier ones are used once each, in order.
                return replies.Count > 1 ? replies.Dequeue() : replies.Peek();
            };
        }

        /// <summary>
        /// Calls for the same key build its sequence: after two calls, the first request gets the
        /// first answer and every later one gets the second.
        /// </summary>
        private void Reply(string methodPath, int status, string body)
        {
            if (!mReplies.ContainsKey(methodPath))
            {
                mReplies[methodPath] = new Queue<LocalServer.Response>();
            }
            mReplies[methodPath].Enqueue(new LocalServer.Response(status, body));
        }

        /// <summary>
        /// The password is passed as a SecureString, built one character at a time; companyId "1"
        /// and locale "ko" are fixed for every login.
        /// </summary>
        private static CommandResultTO Login(string id, string password)
        {
            SecureString secure = new SecureString();
            foreach (char c in password) secure.AppendChar(c);
            LoginWorker worker = new LoginWorker();
            return Commands.Run(worker, () => worker.loginCommand(new LoginReqTO { username = id, companyId = "1", locale = "ko" }, secure));
        }

        [Fact]
        public void VersionCheckAskingForAnUpdateEndsInUpdateRequiredWithVersionAndDownloadUrl()
        {
            // The server announces version 9.1.0 with a download link; the command ends in
            // ERR_C_UPDATE_REQ and passes the parsed VersionTO as obj.
            Reply("GET /api/messenger/version", 200,
                "{\"code\":\"200\",\"data\":{\"importance\":\"normal\",\"version\":\"9.1.0\",\"deviceType\":\"pc\",\"linkUrl\":\"/download/GOSetup.exe\"}}");

            LoginWorker worker = new LoginWorker();
            CommandResultTO result = Commands.Run(worker, worker.GetLoginConfigCommand);

            Assert.Equal(GOExCode.ERR_C_UPDATE_REQ, result.code);
            VersionTO version = (VersionTO)result.obj;
            Assert.Equal("9.1.0", version.data.version);
            Assert.Equal("/download/GOSetup.exe", version.data.linkUrl);
        }

        [Fact]
        public void WrongPasswordEndsInTheServersError()
        {
            Reply("POST /api/login", 401, "{\"code\":\"401\",\"name\":\"common.invalid.login\",\"message\":\"비밀번호가 맞지 않습니다.\"}");

            CommandResultTO result = Login("hong", "wrong");

            // The server's own code and name are passed through as given, not mapped to a
            // GOExCode.
            Assert.Equal("401", result.code);
            Assert.Equal("common.invalid.login", result.name);
            // The login request carries username and password as JSON fields of its body.
            Assert.Contains(mServer.Requests, r => r.Method + " " + r.Path == "POST /api/login" && r.Body.Contains("\"username\":\"hong\"") && r.Body.Contains("\"password\":\"wrong\""));
        }

        [Fact]
        public void OtpRedirectEndsInOtpRequired()
        {
            // A successful status whose data holds a redirect to /otpLogin does not count as a
            // login: it ends in ERR_C_OTP.
            Reply("POST /api/login", 200, "{\"code\":\"200\",\"data\":{\"redirect\":\"/otpLogin\"}}");

            Assert.Equal(GOExCode.ERR_C_OTP, Login("hong", "secret").code);
        }

        // an expired session (401 common.unauthenticated) logs in again with the stored account, then the check is retried
        [Fact]
        public void ExpiredSessionLogsInAgainWithTheStoredAccount()
        {
            // The stored account is what the re-login uses; the test passes nothing else in.
            ApplicationConfigData.GetConfig().SetUserID("hong");
            ApplicationConfigData.GetConfig().SetPassword("secret");
            // Session answers 401 then 200, so the expected sequence is: session check (401),
            // login, session check again (200).
            Reply("GET /api/user/session", 401, "{\"code\":\"401\",\"name\":\"common.unauthenticated\"}");
            Reply("GET /api/user/session", 200, "{\"code\":\"200\"}");
            Reply("POST /api/login", 200, "{\"code\":\"200\",\"data\":{}}");

            // SessionCheckerCommand takes the completion callback directly instead of raising an
            // event.
            AliveTO alive = Commands.Wait<AliveTO>(complete => SessionCheckerTask.GetInstance().SessionCheckerCommand(complete));

            Assert.Equal(GOExCode.SUCCESS, alive.code);
            // Three requests confirm a single login and a single retry, with the login in the
            // middle.
            Assert.Equal(3, mServer.Requests.Count);
            Assert.Equal("POST /api/login", mServer.Requests[1].Method + " " + mServer.Requests[1].Path);
            Assert.Contains("\"password\":\"secret\"", mServer.Requests[1].Body);
        }

        // another PC's login (XMPP "auth" with its session id): our session is asked for, without logging in again
        [Fact]
        public void OtherPcLoginEndsOurSessionWhenTheServerDroppedIt()
        {
            // Only the session check is scripted; any login attempt would show up as a second
            // recorded request.
            Reply("GET /api/user/session", 401, "{\"code\":\"401\",\"name\":\"common.unauthenticated\"}");

            LoginTO result = Commands.Wait<LoginTO>(complete => ReLoginTask.GetInstance().CheckConflictSessionCommand("other-pc-session", complete));

            Assert.Equal("401", result.code);
            // Exactly one request with an empty body; the 401 comes back unchanged as the result
            // code.
            Assert.Equal(new[] { "GET /api/user/session " }, mServer.Requests.Select(r => r.Method + " " + r.Path + " " + r.Body));
        }

        // 조직도 다시 받기 (settings) with an empty org chart, when the apns token list cannot be read: the company root
        // is still made, and the failure is what the window is told
        [Fact]
        public void MemberSyncWhoseApnsRequestFailsStillMakesTheCompanyRootAndEndsInAnError()
        {
            // Company 1 must be configured and current, and the cached company list cleared and
            // given a name. The tables must also exist before the sync writes into them.
            ApplicationConfigData.GetConfig().SetCompanyConfigs(new List<CompanyConfigInfo> { new CompanyConfigInfo { CompanyId = "1" } });
            ApplicationCommonData.data.CurruntCompany.CompanyId = "1";
            ApplicationCommonData.data.GroupCompany.clearCompanies();
            ApplicationCommonData.data.GroupCompany.GetCompanyInfo("1").CompanyName = "다우";
            new SqliteData().CheckDatabaseVersion();
            // A page marked as the last one, holding no rows.
            string empty = "{\"code\":\"200\",\"page\":{\"lastPage\":\"true\"},\"data\":[]}";
            Reply("GET /api/messenger/org/depts", 200, empty);
            Reply("GET /api/messenger/org/users", 200, empty);
            Reply("GET /api/messenger/org/relation", 200, empty);
            Reply("GET /api/messenger/org/positions", 200, "{\"code\":\"200\",\"data\":{\"companyId\":\"1\",\"positions\":[],\"grades\":[],\"duties\":[]}}");
            Reply("GET /api/messenger/profile/visible", 200, "{\"code\":\"200\",\"data\":{\"allowed\":\"true\",\"visibleProfileItems\":\"\"}}");
            Reply("GET /api/messenger/favorite", 200, empty);
            // The 502 with an empty body is the one failing request; the others succeed with no
            // data.
            Reply("GET /api/messenger/apns/tokens", 502, "");

            LoginWorker worker = new LoginWorker();
            CommandResultTO result = Commands.Run(worker, worker.MemberSyncCommand);

            // The failure is reported as ERR_C_SYSTEM even though the other requests succeeded.
            Assert.Equal(GOExCode.ERR_C_SYSTEM, result.code);
            OrganizationSqliteData data = new OrganizationSqliteData();
            // selectCompanies("") returns rows of id and name; the single row shows the company
            // root was written despite the failure.
            Assert.Equal(new[] { "1", "다우" }, data.selectCompanies("").Single());
            data.Close();
            // ApplicationCommonData is shared by all tests, so the company list is cleared again.
            ApplicationCommonData.data.GroupCompany.clearCompanies();
        }

        // switching company (title menu): the server's session moves, then the current company follows
        [Fact]
        public void CompanySwitchMovesTheCurrentCompany()
        {
            // GetCompanyInfo gives an entry for id 2 that the test fills in, so the switch has a
            // cached company to move to.
            CompanyInfo company = ApplicationCommonData.data.GroupCompany.GetCompanyInfo("2");
            company.CompanyId = "2";
            company.CompanyName = "다우2";
            ApplicationCommonData.data.CurruntCompany.CompanyId = "1";
            Reply("POST /api/user/session/switch", 200, "{\"code\":\"200\",\"data\":{\"companyId\":\"2\"}}");

            GroupOffice.Main.SessionSwitchWorker worker = new GroupOffice.Main.SessionSwitchWorker();
            // The server's reply carries only companyId; the name asserted below comes from the
            // cached entry.
            CommandResultTO result = Commands.Run(worker, () => worker.sessionSwitchCommand("2"));

            Assert.Equal(GOExCode.SUCCESS, result.code);
            Assert.Equal("2", ApplicationCommonData.data.CurruntCompany.CompanyId);
            Assert.Equal("다우2", ApplicationCommonData.data.CurruntCompany.CompanyName);
            // The cached entry for company 2 would otherwise remain in the shared static data for
            // later tests.
            ApplicationCommonData.data.GroupCompany.clearCompanies();
        }
    }
}
