using GroupOffice.Common;
using GroupOffice.Common.BaseWindow.Data;
using GroupOffice.Common.Server;
using GroupOffice.Common.Sqlite;
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace GroupOffice.Tests
{
    public class CoreReqTO : BaseReqTransObject
    {
        public string companyId { get; set; }
        public string page { get; set; }
    }

    // the settings file points the program at the local server, and SqliteData drops and creates the tables: with the
    // other tests that do so, one at a time
    [Collection("server settings")]
    public class CoreTests
    {
        private static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // serves one request with the given status and body; returns "METHOD rawUrl contentType\nbody"
        private static string ServeOnce(Func<string> call, int status, string body, out string result)
        {
            int port = FreePort();
            ApplicationConfigData.GetConfig().SetInitProtocal("http");
            ApplicationConfigData.GetConfig().SetHost("127.0.0.1:" + port);
            ApplicationConfigData.GetConfig().SetHostContext("/go");
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                string seen = null;
                Thread server = new Thread(() =>
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); } catch (Exception) { return; }
                    string reqBody = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    seen = ctx.Request.HttpMethod + " " + ctx.Request.RawUrl + " " + ctx.Request.ContentType + "\n" + reqBody;
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    ctx.Response.StatusCode = status;
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                });
                server.Start();
                result = call();
                server.Join(10000);
                return seen;
            }
        }

        [Fact]
        public void GetSendsQueryAfterExistingQueryAndReadsReply()
        {
            string code;
            string seen = ServeOnce(() =>
            {
                CoreReqTO req = new CoreReqTO { companyId = "7", page = "1" };
                return new ServerData().GetSyncCommand<BaseTransObject>(UrlManager.GetServerContext() + UrlManager.URL_VERSION + "?lang=ko", req).code;
            }, 200, "{\"code\":\"200\",\"message\":\"ok\"}", out code);

            Assert.Equal(GOExCode.SUCCESS, code);
            Assert.StartsWith("GET /go" + UrlManager.URL_VERSION + "?lang=ko&companyId=7&page=1 ", seen);
        }

        [Fact]
        public void PostSendsJsonBody()
        {
            string code;
            string seen = ServeOnce(() =>
            {
                CoreReqTO req = new CoreReqTO { companyId = "7", IsQueryString = false };
                return new ServerData().PostSyncCommand<BaseTransObject>(UrlManager.GetServerContext() + UrlManager.URL_LOGIN, req).code;
            }, 200, "{\"code\":\"200\"}", out code);

            Assert.Equal(GOExCode.SUCCESS, code);
            Assert.StartsWith("POST /go" + UrlManager.URL_LOGIN + " application/json", seen);
            Assert.Contains("\"companyId\":\"7\"", seen);
            Assert.DoesNotContain("IsQueryString", seen);
        }

        [Fact]
        public void HttpErrorGivesItsCodeAndNetworkErrorCallsBack()
        {
            string name = null;
            string code;
            ServeOnce(() =>
            {
                BaseTransObject bto = new ServerData().GetSyncCommand<BaseTransObject>(UrlManager.GetServerContext() + UrlManager.URL_USER_SESSION);
                name = bto.name;
                return bto.code;
            }, 401, "{\"name\":\"common.unauthenticated\"}", out code);
            Assert.Equal(GOExCode.ERR_S_UNAUTHORIZED, code);
            Assert.Equal(GOExCode.EXP_NAME_UNAUTHENTICATED, name);

            string closed = "http://127.0.0.1:" + FreePort() + "/api/logout";
            GOException sync = Assert.Throws<GOException>(() => new ServerData().GetSyncCommand<BaseTransObject>(closed));
            Assert.Equal(GOExCode.ERR_C_HTTPWEBREQUEST, sync.GoCode);

            object reply = null;
            ManualResetEvent done = new ManualResetEvent(false);
            ServerData async = new ServerData();
            async.delegateServerData += (obj) => { reply = obj; done.Set(); };
            async.PostAsyncCommand<BaseTransObject>(closed, null);
            Assert.True(done.WaitOne(10000));
            Assert.Equal(GOExCode.ERR_C_HTTPWEBREQUEST, ((GOException)reply).GoCode);
        }

        [Fact]
        public void SettingWrittenIsReadBackAfterReload()
        {
            ApplicationConfigData.GetConfig().SetSmtpHost("smtp.test");
            ApplicationConfigData.GetConfig().SetPassword("secret");

            ApplicationConfigXml reloaded = new ApplicationConfigXml();
            Assert.Equal("smtp.test", reloaded.GetSmtpHost());
            Assert.NotEqual("secret", reloaded.GetPassword());
            Assert.Equal("secret", ApplicationConfigData.GetConfig().GetPassword());
        }

        [Fact]
        public void SqliteDataCreatesTablesInEncryptedFileAndWindowSizeIsKept()
        {
            // a new database file, as on the first start
            string file = Path.Combine(GroupOffice.Util.FileUtil.GetApplicationDataPath(), "goupoffice.resource.xdib");
            File.Delete(file);
            ApplicationConfigData.GetConfig().SetDatabaseVersion("");
            SqliteData data = new SqliteData();
            Assert.True(data.CheckDatabaseVersion());
            data.Close();

            byte[] head = new byte[15];
            using (FileStream fs = File.OpenRead(file))
                fs.Read(head, 0, head.Length);
            Assert.NotEqual("SQLite format 3", Encoding.ASCII.GetString(head));

            Assert.Equal(GOExCode.SUCCESS, RunTask(t => t.SaveWindowSize("CoreTests.Window", 640, 480)).code);
            SqliteResultTO read = RunTask(t => t.GetWindowSize("CoreTests.Window"));
            Assert.Equal("640", ((Hashtable)read.obj)["width"]);
            Assert.Equal("480", ((Hashtable)read.obj)["height"]);
        }

        private static SqliteResultTO RunTask(Action<BaseWindowSqliteTask> command)
        {
            SqliteResultTO result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            BaseWindowSqliteTask task = new BaseWindowSqliteTask();
            task.delegateTaskComplete += (obj) => { result = obj as SqliteResultTO; done.Set(); };
            command(task);
            Assert.True(done.WaitOne(10000));
            return result;
        }
    }
}
