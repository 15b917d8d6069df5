using GroupOffice.AttchFile.TransObject;
using GroupOffice.AttchFile.Worker;
using GroupOffice.Chat.Worker;
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Define;
using GroupOffice.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace GroupOffice.Tests
{
    // The groupware server stands in as an HttpListener on 127.0.0.1; the program finds it through its host settings
    // (one global setting: the test classes that change it share a collection, so they do not run at the same time).
    [Collection("server settings")]
    public class AttachFileTests : IDisposable
    {
        private readonly HttpListener mListener = new HttpListener();
        private readonly List<HttpListenerRequest> mRequests = new List<HttpListenerRequest>();
        private Func<HttpListenerRequest, byte[]> mReply;
        private string mContentType = "application/json";

        public AttachFileTests()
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
                    byte[] body = mReply(ctx.Request);
                    lock (mRequests) { mRequests.Add(ctx.Request); }
                    ctx.Response.ContentType = mContentType;
                    ctx.Response.ContentLength64 = body.Length;
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            }
            catch (Exception) { }
        }

        // runs a worker command and waits for its CommandComplete, collecting its CommandStatus reports
        private static CommandResultTO Run(WorkerBase worker, Action start, List<DownUploadStatusInfo> statuses = null)
        {
            CommandResultTO result = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            worker.CommandStatus += (s) => { if (statuses != null) lock (statuses) { statuses.Add((DownUploadStatusInfo)s); } };
            worker.CommandComplete += (r) => { result = r; done.Set(); };
            start();
            Assert.True(done.Wait(20000));
            return result;
        }

        [Fact]
        public void AttachedFileListReturnsTheItemsOfTheServedPage()
        {
            mReply = (r) => Encoding.UTF8.GetBytes("{\"code\":\"200\",\"data\":["
                + "{\"messageId\":\"m1\",\"createdAt\":\"2026-12-09T10:00:00.000+09:00\",\"attache\":{\"id\":\"a1\",\"name\":\"plan.hwp\",\"size\":\"2048\",\"thumbSmall\":\"\"}},"
                + "{\"messageId\":\"m2\",\"createdAt\":\"2026-12-10T11:30:00.000+09:00\",\"attache\":{\"id\":\"a2\",\"name\":\"photo.jpg\",\"size\":\"4096\",\"thumbSmall\":\"/thumb/a2\"}}]}");
            AttachFileWorker worker = new AttachFileWorker();
            CommandResultTO result = Run(worker, () => worker.GetAttachFileListCommand("55", "40", "", "9", ChatType.room));

            Assert.Equal(GOExCode.SUCCESS, result.code);
            AttachFilListTO list = (AttachFilListTO)result.obj;
            Assert.Equal(new[] { "m1", "m2" }, list.data.ConvertAll(d => d.messageId));
            Assert.Equal("photo.jpg", list.data[1].attache.name);
            HttpListenerRequest req = mRequests[0];
            Assert.Equal("/api/chat/55/files", req.Url.AbsolutePath);
            Assert.Equal("40", req.QueryString["size"]);
            Assert.Equal("9", req.QueryString["userSeq"]);
        }

        [Fact]
        public void DownloadWritesTheServedBytesUnderAUniqueName()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            ApplicationConfigData.GetConfig().SetDownloadPath(folder);
            string taken = Path.Combine(ApplicationConfigData.GetConfig().GetDownloadPath(), "report.pdf");
            File.WriteAllText(taken, "older file");
            byte[] served = new byte[300000];
            new Random(7).NextBytes(served);
            mReply = (req) => served;
            mContentType = "application/octet-stream";

            // as AttachFileMgt.DownloadFile does
            string name = FileUtil.GetUniqueDownFileName("report.pdf");
            Assert.NotEqual("report.pdf", name);
            AttachFileWorker worker = new AttachFileWorker();
            CommandResultTO result = Run(worker, () => worker.DownLoadFile("a7", name, "m7", "9"));

            Assert.Equal(GOExCode.SUCCESS, result.code);
            Assert.Equal("m7", worker.mDownMessageId);
            Assert.Equal(served, File.ReadAllBytes(Path.Combine(ApplicationConfigData.GetConfig().GetDownloadPath(), name)));
            Assert.Equal("older file", File.ReadAllText(taken));
            Assert.EndsWith(UrlManager.URL_CHAT_FILES + "/a7", mRequests[0].Url.AbsolutePath);
            Assert.Equal("9", mRequests[0].QueryString["userSeq"]);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void DownloadTheServerRefusesEndsWithItsCodeAndWritesNothing()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            ApplicationConfigData.GetConfig().SetDownloadPath(folder);
            mReply = (req) => Encoding.UTF8.GetBytes("{\"code\":\"400\",\"name\":\"common.bad.request\",\"message\":\"deleted file\"}");

            AttachFileWorker worker = new AttachFileWorker();
            CommandResultTO result = Run(worker, () => worker.DownLoadFile("a8", "gone.pdf", "m8", "9"));

            Assert.Equal("400", result.code);
            Assert.Equal("deleted file", result.message);
            Assert.False(File.Exists(Path.Combine(folder, "gone.pdf")));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void UploadSendsTheFileAsMultipartWithProgressThenTheMessage()
        {
            CompanyInfo company = ApplicationCommonData.data.GroupCompany.GetCompanyInfo("c1");
            company.CompanyId = "c1";
            company.UserId = "9";
            // the program takes the file name after the last '\\' (on Linux this is one file name holding a '\\')
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string file = folder + "\\upload.pdf";
            byte[] bytes = new byte[200000];
            new Random(3).NextBytes(bytes);
            File.WriteAllBytes(file, bytes);
            List<string> bodies = new List<string>();
            mReply = (req) =>
            {
                string body = new StreamReader(req.InputStream, Encoding.GetEncoding("ISO-8859-1")).ReadToEnd();
                lock (bodies) { bodies.Add(req.ContentType + "\n" + body); }
                return Encoding.UTF8.GetBytes(req.Url.AbsolutePath.EndsWith(UrlManager.URL_CHAT_FILES)
                    ? "{\"code\":\"200\",\"data\":{\"id\":\"f1\",\"thumbnail\":\"\"}}"
                    : "{\"code\":\"200\",\"data\":{\"messageId\":\"m9\"}}");
            };
            SendMessageEntity sme = new SendMessageEntity();
            sme.Cid = "cid1";
            sme.MessageType = SendMessageType.File;
            sme.ClientAttPath = file;
            sme.SendUserSeq = "9";
            List<DownUploadStatusInfo> statuses = new List<DownUploadStatusInfo>();
            ChatWorker worker = new ChatWorker();
            CommandResultTO result = Run(worker, () => worker.SendMessageRoomCommand(ChatType.room, "55", sme, null), statuses);

            Assert.Equal(GOExCode.SUCCESS, result.code);
            Assert.Equal("f1", sme.AttId);
            Assert.Equal("m9", sme.MessageId);
            Assert.Equal(2, bodies.Count);
            Assert.StartsWith("multipart/form-data", bodies[0]);
            string nl = Environment.NewLine;
            Assert.Contains("name=\"companyId\"" + nl + nl + "c1" + nl, bodies[0]);
            Assert.Contains("name=\"file\"; filename=\"upload.pdf\"", bodies[0]);
            Assert.Contains(Encoding.GetEncoding("ISO-8859-1").GetString(bytes), bodies[0]);
            Assert.Contains("attId=f1", bodies[1]);
            Assert.Contains(statuses, s => s.messageKey == "cid1" && s.totalSize > 0);
            File.Delete(file);
            Directory.Delete(folder, true);
        }
    }
}
