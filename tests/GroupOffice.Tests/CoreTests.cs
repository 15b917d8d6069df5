/*
 * Exercises the shared client core against a LocalServer whose host context is "/go". It covers
 * GET and POST requests built from transfer objects, and how HTTP and connection failures turn
 * into result codes or exceptions. It also covers settings persisted to the settings file, the
 * encrypted SQLite file with its window-size table, worker commands and SQLite tasks that throw,
 * downloads that carry request data, and the SSL-check toggle. Each test shapes answers through
 * mServer.Reply, reads what the server recorded in mServer.Requests, and uses Commands to wait for
 * asynchronous results.
 */
using GroupOffice.Common;
using GroupOffice.Common.BaseWindow.Data;
using GroupOffice.Common.Server;
using GroupOffice.Common.Sqlite;
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

namespace GroupOffice.Tests
{
    /// <summary>
    /// Request object whose two properties become query parameters on a GET and JSON fields on a
    /// POST; their lowercase names are the keys the assertions look for.
    /// </summary>
    public class CoreReqTO : BaseReqTransObject
    {
        public string companyId { get; set; }
        public string page { get; set; }
    }

    // the settings file points the program at the local server, and SqliteData drops and creates the tables: with the
    // other tests that do so, one at a time
    [Collection("server settings")]
    public class CoreTests : WithLocalServer
    {
        /// <summary>
        /// Host context "/go" makes every URL built from UrlManager.GetServerContext begin with
        /// /go, as the request-line assertions expect.
        /// </summary>
        public CoreTests() : base("/go")
        {
        }

        // a command and a SQLite task whose body throws, as any one's may
        private class ThrowingWorker : WorkerBase
        {
            public void Start() { initCommandSingleton(901, false); }
            /// <summary>
            /// Throws from the command's body, so the command's completion path has to turn the
            /// exception into a result code.
            /// </summary>
            protected override void excuteCommand(object sender, DoWorkEventArgs e) { throw new InvalidOperationException("fails"); }
        }

        private class ThrowingTask : SqliteTask
        {
            public void Start() { SqliteTaskMgt.getInstance().push(this); }
            public override void worker(object sender, DoWorkEventArgs e) { throw new InvalidOperationException("fails"); }
        }

        // a download that sends data with its request
        private class DataDownload : ServerData
        {
            /// <summary>
            /// Wraps DownloadFileCommand in a public Start so Commands.Run can start it; the data
            /// string travels as the request body.
            /// </summary>
            public void Start(string url, string data, string path) { DownloadFileCommand(url, data, path); }
        }


        [Fact]
        public void GetSendsQueryAfterExistingQueryAndReadsReply()
        {
            CoreReqTO to = new CoreReqTO { companyId = "7", page = "1" };
            // The URL already carries "?lang=ko", so the object's properties are appended with "&"
            // instead of a second "?": companyId=7, then page=1.
            string code = new ServerData().GetSyncCommand<BaseTransObject>(UrlManager.GetServerContext() + UrlManager.URL_VERSION + "?lang=ko", to).code;

            Assert.Equal(GOExCode.SUCCESS, code);
            // ToString is "METHOD rawUrl", a newline, then the body, so StartsWith pins the exact
            // request line, ending where the empty GET body begins.
            Assert.StartsWith("GET /go" + UrlManager.URL_VERSION + "?lang=ko&companyId=7&page=1\n", mServer.Requests.Single().ToString());
        }

        [Fact]
        public void PostSendsJsonBody()
        {
            // IsQueryString = false switches the object from query parameters to a JSON body; the
            // flag itself must stay out of the serialized fields.
            CoreReqTO to = new CoreReqTO { companyId = "7", IsQueryString = false };
            string code = new ServerData().PostSyncCommand<BaseTransObject>(UrlManager.GetServerContext() + UrlManager.URL_LOGIN, to).code;

            Assert.Equal(GOExCode.SUCCESS, code);
            LocalServer.Request seen = mServer.Requests.Single();
            Assert.StartsWith("POST /go" + UrlManager.URL_LOGIN + "\n", seen.ToString());
            Assert.StartsWith("application/json", seen.ContentType);
            Assert.Contains("\"companyId\":\"7\"", seen.Body);
            Assert.DoesNotContain("IsQueryString", seen.Body);
        }

        [Fact]
        public void HttpErrorGivesItsCodeAndNetworkErrorCallsBack()
        {
            // A 401 carrying the name common.unauthenticated comes back as a result object, not an
            // exception: the status maps to ERR_S_UNAUTHORIZED and the name is kept.
            mServer.Reply = (req) => new LocalServer.Response(401, "{\"name\":\"common.unauthenticated\"}");
            BaseTransObject bto = new ServerData().GetSyncCommand<BaseTransObject>(UrlManager.GetServerContext() + UrlManager.URL_USER_SESSION);
            Assert.Equal(GOExCode.ERR_S_UNAUTHORIZED, bto.code);
            Assert.Equal(GOExCode.EXP_NAME_UNAUTHENTICATED, bto.name);

            // FreePort stops its probe listener before returning, so nothing listens on this port
            // and the connection is refused.
            string closed = "http://127.0.0.1:" + LocalServer.FreePort() + "/api/logout";
            // On the synchronous path a connection failure is thrown as a GOException carrying
            // ERR_C_HTTPWEBREQUEST.
            GOException sync = Assert.Throws<GOException>(() => new ServerData().GetSyncCommand<BaseTransObject>(closed));
            Assert.Equal(GOExCode.ERR_C_HTTPWEBREQUEST, sync.GoCode);

            object reply = null;
            ManualResetEvent done = new ManualResetEvent(false);
            ServerData async = new ServerData();
            // The asynchronous path throws nothing; it hands the same GOException to
            // delegateServerData, which is the only signal, so the test waits up to ten seconds on
            // the event.
            async.delegateServerData += (obj) => { reply = obj; done.Set(); };
            async.PostAsyncCommand<BaseTransObject>(closed, null);
            Assert.True(done.WaitOne(10000));
            Assert.Equal(GOExCode.ERR_C_HTTPWEBREQUEST, ((GOException)reply).GoCode);
        }

        [Fact]
        public void SettingWrittenIsReadBackAfterReload()
        {
            // Both setters write through to the settings file, and a fresh ApplicationConfigXml
            // re-reads it. The host proves the value persisted; the password proves it is not
            // stored as written, while GetConfig still returns it in plain form.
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
            // Deleting the file and clearing the stored database version make CheckDatabaseVersion
            // take the first-start path that creates the tables.
            File.Delete(file);
            ApplicationConfigData.GetConfig().SetDatabaseVersion("");
            SqliteData data = new SqliteData();
            Assert.True(data.CheckDatabaseVersion());
            data.Close();

            // A plain SQLite file begins with the 15 ASCII bytes "SQLite format 3"; an encrypted
            // file must not.
            byte[] head = new byte[15];
            using (FileStream fs = File.OpenRead(file))
                fs.Read(head, 0, head.Length);
            Assert.NotEqual("SQLite format 3", Encoding.ASCII.GetString(head));

            // Each call runs a fresh BaseWindowSqliteTask and asserts it succeeded; the sizes come
            // back as strings under "width" and "height".
            Commands.Sqlite<BaseWindowSqliteTask>(t => t.SaveWindowSize("CoreTests.Window", 640, 480));
            Hashtable read = (Hashtable)Commands.Sqlite<BaseWindowSqliteTask>(t => t.GetWindowSize("CoreTests.Window"));
            Assert.Equal("640", read["width"]);
            Assert.Equal("480", read["height"]);
        }

        [Fact]
        public void CommandOrTaskThatThrowsEndsInErrorCode()
        {
            // twice: the failed single-instance command does not block its next start
            for (int i = 0; i < 2; i++)
            {
                ThrowingWorker worker = new ThrowingWorker();
                // A throwing command ends in ERR_C_SYSTEM through CommandComplete, not as an
                // unhandled exception.
                Assert.Equal(GOExCode.ERR_C_SYSTEM, Commands.Run(worker, worker.Start).code);
            }

            ThrowingTask task = new ThrowingTask();
            // The failure reaches delegateTaskComplete as a SqliteResultTO with ERR_C_SQL;
            // subscribing before Start means a quick completion is not missed.
            object result = Commands.Wait<object>(done => { task.delegateTaskComplete += (r) => done(r); task.Start(); });
            Assert.Equal(GOExCode.ERR_C_SQL, ((SqliteResultTO)result).code);
        }

        [Fact]
        public void DownloadWithDataSendsItAndSavesTheFile()
        {
            // A byte-array reply is served as a 200 application/octet-stream body.
            mServer.Reply = (req) => new byte[] { 1, 2, 3 };
            // GetTempFileName creates an empty file, so the assertion below reads only what the
            // download wrote into it.
            string path = Path.GetTempFileName();
            DataDownload server = new DataDownload();

            Assert.Equal(GOExCode.SUCCESS, Commands.Run(server, () => server.Start(mServer.Url + "/go/down", "fileId=5", path)).code);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(path));
            // The data argument arrives as the raw request body, unchanged.
            Assert.Equal("fileId=5", mServer.Requests.Single().Body);
            File.Delete(path);
        }

        [Fact]
        public void IgnoreSslSetBackToFalseRestoresCertificateChecks()
        {
            ServerData server = new ServerData();
            server.SetIgnoreSSL(true);
            server.SetIgnoreSSL(false);
            // ServerCertificateValidationCallback is process-wide; turning the flag off must set
            // it back to null so the default certificate checks apply again.
            Assert.Null(ServicePointManager.ServerCertificateValidationCallback);
        }
    }
}
