using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Login.TransObject;
using GroupOffice.Login.Worker;
using Xunit;

namespace GroupOffice.Tests
{
    // Login (issue 12) against a local groupware server. The settings file points the program at it: with the other
    // tests that do so, one at a time
    [Collection("server settings")]
    public class LoginTests : IDisposable
    {
        private readonly HttpListener mListener = new HttpListener();
        private readonly List<string> mRequests = new List<string>();
        // "METHOD path" -> replies served in turn (the last one repeats): status and JSON body
        private readonly Dictionary<string, Queue<KeyValuePair<int, string>>> mReplies = new Dictionary<string, Queue<KeyValuePair<int, string>>>();

        public LoginTests()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            ApplicationConfigData.GetConfig().SetInitProtocal("http");
            ApplicationConfigData.GetConfig().SetHost("127.0.0.1:" + port);
            ApplicationConfigData.GetConfig().SetHostContext("");
            ApplicationCommonData.data.IsHttps = false;
            mListener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            mListener.Start();
            Task.Run(() => Serve());
        }

        private void Reply(string methodPath, int status, string body)
        {
            if (!mReplies.ContainsKey(methodPath))
            {
                mReplies[methodPath] = new Queue<KeyValuePair<int, string>>();
            }
            mReplies[methodPath].Enqueue(new KeyValuePair<int, string>(status, body));
        }

        private void Serve()
        {
            while (mListener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = mListener.GetContext(); } catch (Exception) { return; }
                string key = ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath;
                string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                lock (mRequests) mRequests.Add(key + " " + body);
                KeyValuePair<int, string> reply = new KeyValuePair<int, string>(404, "{\"code\":\"404\"}");
                lock (mReplies)
                {
                    Queue<KeyValuePair<int, string>> replies;
                    if (mReplies.TryGetValue(key, out replies))
                    {
                        reply = replies.Count > 1 ? replies.Dequeue() : replies.Peek();
                    }
                }
                byte[] bytes = Encoding.UTF8.GetBytes(reply.Value);
                ctx.Response.StatusCode = reply.Key;
                ctx.Response.ContentType = "application/json";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            mListener.Close();
        }

        // runs a command on a pool thread (no SynchronizationContext) and waits for its completion
        private static T Run<T>(Action<Action<T>> command)
        {
            T result = default(T);
            ManualResetEvent done = new ManualResetEvent(false);
            Task.Run(() => command(r => { result = r; done.Set(); }));
            Assert.True(done.WaitOne(30000), "no completion");
            return result;
        }

        private static CommandResultTO Login(string id, string password)
        {
            return Run<CommandResultTO>(complete =>
            {
                LoginWorker worker = new LoginWorker();
                worker.CommandComplete += r => complete(r);
                SecureString secure = new SecureString();
                foreach (char c in password) secure.AppendChar(c);
                worker.loginCommand(new LoginReqTO { username = id, companyId = "1", locale = "ko" }, secure);
            });
        }

        [Fact]
        public void VersionCheckAskingForAnUpdateEndsInUpdateRequiredWithVersionAndDownloadUrl()
        {
            Reply("GET /api/messenger/version", 200,
                "{\"code\":\"200\",\"data\":{\"importance\":\"normal\",\"version\":\"9.1.0\",\"deviceType\":\"pc\",\"linkUrl\":\"/download/GOSetup.exe\"}}");

            CommandResultTO result = Run<CommandResultTO>(complete =>
            {
                LoginWorker worker = new LoginWorker();
                worker.CommandComplete += r => complete(r);
                worker.GetLoginConfigCommand();
            });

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

            Assert.Equal("401", result.code);
            Assert.Equal("common.invalid.login", result.name);
            Assert.Contains(mRequests, r => r.StartsWith("POST /api/login ") && r.Contains("\"username\":\"hong\"") && r.Contains("\"password\":\"wrong\""));
        }

        [Fact]
        public void OtpRedirectEndsInOtpRequired()
        {
            Reply("POST /api/login", 200, "{\"code\":\"200\",\"data\":{\"redirect\":\"/otpLogin\"}}");

            Assert.Equal(GOExCode.ERR_C_OTP, Login("hong", "secret").code);
        }

        // an expired session (401 common.unauthenticated) logs in again with the stored account, then the check is retried
        [Fact]
        public void ExpiredSessionLogsInAgainWithTheStoredAccount()
        {
            ApplicationConfigData.GetConfig().SetUserID("hong");
            ApplicationConfigData.GetConfig().SetPassword("secret");
            Reply("GET /api/user/session", 401, "{\"code\":\"401\",\"name\":\"common.unauthenticated\"}");
            Reply("GET /api/user/session", 200, "{\"code\":\"200\"}");
            Reply("POST /api/login", 200, "{\"code\":\"200\",\"data\":{}}");

            AliveTO alive = Run<AliveTO>(complete => SessionCheckerTask.GetInstance().SessionCheckerCommand(complete));

            Assert.Equal(GOExCode.SUCCESS, alive.code);
            Assert.Equal(3, mRequests.Count);
            Assert.StartsWith("POST /api/login ", mRequests[1]);
            Assert.Contains("\"password\":\"secret\"", mRequests[1]);
        }

        // another PC's login (XMPP "auth" with its session id): our session is asked for, without logging in again
        [Fact]
        public void OtherPcLoginEndsOurSessionWhenTheServerDroppedIt()
        {
            Reply("GET /api/user/session", 401, "{\"code\":\"401\",\"name\":\"common.unauthenticated\"}");

            LoginTO result = Run<LoginTO>(complete => ReLoginTask.GetInstance().CheckConflictSessionCommand("other-pc-session", complete));

            Assert.Equal("401", result.code);
            Assert.Equal(new[] { "GET /api/user/session " }, mRequests.ToArray());
        }

        // switching company (title menu): the server's session moves, then the current company follows
        [Fact]
        public void CompanySwitchMovesTheCurrentCompany()
        {
            CompanyInfo company = ApplicationCommonData.data.GroupCompany.GetCompanyInfo("2");
            company.CompanyId = "2";
            company.CompanyName = "다우2";
            ApplicationCommonData.data.CurruntCompany.CompanyId = "1";
            Reply("POST /api/user/session/switch", 200, "{\"code\":\"200\",\"data\":{\"companyId\":\"2\"}}");

            CommandResultTO result = Run<CommandResultTO>(complete =>
            {
                GroupOffice.Main.SessionSwitchWorker worker = new GroupOffice.Main.SessionSwitchWorker();
                worker.CommandComplete += r => complete(r);
                worker.sessionSwitchCommand("2");
            });

            Assert.Equal(GOExCode.SUCCESS, result.code);
            Assert.Equal("2", ApplicationCommonData.data.CurruntCompany.CompanyId);
            Assert.Equal("다우2", ApplicationCommonData.data.CurruntCompany.CompanyName);
            ApplicationCommonData.data.GroupCompany.clearCompanies();
        }
    }
}
