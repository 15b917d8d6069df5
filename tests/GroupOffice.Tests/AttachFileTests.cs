using GroupOffice.AttchFile.TransObject;
using GroupOffice.AttchFile.Worker;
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
                    lock (mRequests) { mRequests.Add(ctx.Request); }
                    byte[] body = mReply(ctx.Request);
                    ctx.Response.ContentLength64 = body.Length;
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            }
            catch (Exception) { }
        }

        // runs a worker command and waits for its CommandComplete, collecting its CommandStatus reports
        private static CommandResultTO Run(AttachFileWorker worker, Action start, List<DownUploadStatusInfo> statuses = null)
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
            mReply = (req) => Encoding.UTF8.GetBytes("{\"code\":\"200\",\"data\":["
                + "{\"messageId\":\"m1\",\"createdAt\":\"2026-12-09T10:00:00.000+09:00\",\"attache\":{\"id\":\"a1\",\"name\":\"plan.hwp\",\"size\":2048,\"thumbSmall\":\"\"}},"
                + "{\"messageId\":\"m2\",\"createdAt\":\"2026-12-10T11:30:00.000+09:00\",\"attache\":{\"id\":\"a2\",\"name\":\"photo.jpg\",\"size\":4096,\"thumbSmall\":\"/thumb/a2\"}}]}");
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
            string taken = ApplicationConfigData.GetConfig().GetDownloadPath() + "\\report.pdf";
            File.WriteAllText(taken, "older file");
            byte[] served = new byte[300000];
            new Random(7).NextBytes(served);
            mReply = (req) => served;

            // as AttachFileMgt.DownloadFile does
            string name = FileUtil.GetUniqueDownFileName("report.pdf");
            Assert.NotEqual("report.pdf", name);
            List<DownUploadStatusInfo> statuses = new List<DownUploadStatusInfo>();
            AttachFileWorker worker = new AttachFileWorker();
            CommandResultTO result = Run(worker, () => worker.DownLoadFile("a7", name, "m7", "9"), statuses);

            Assert.Equal(GOExCode.SUCCESS, result.code);
            Assert.Equal("m7", worker.mDownMessageId);
            Assert.Equal(served, File.ReadAllBytes(ApplicationConfigData.GetConfig().GetDownloadPath() + "\\" + name));
            Assert.Equal("older file", File.ReadAllText(taken));
            Assert.Contains(statuses, s => s.totalSize == served.Length);
            Assert.EndsWith(UrlManager.URL_CHAT_FILES + "/a7", mRequests[0].Url.AbsolutePath);
            Assert.Equal("9", mRequests[0].QueryString["userSeq"]);
        }
    }
}
