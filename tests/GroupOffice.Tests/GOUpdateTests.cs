extern alias GOCommon;

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using GOCommon::GroupOffice.Common;
using GOUpdate.Entity;
using GOUpdate.Worker;
using Xunit;

namespace GroupOffice.Tests
{
    // GOUpdate's UpdateWorker against a local download server
    public class GOUpdateTests : IDisposable
    {
        private static readonly byte[] Installer = { 0x4d, 0x5a, 1, 2, 3, 4, 5 };
        private readonly HttpListener mListener = new HttpListener();
        private readonly List<string> mRequests = new List<string>();
        private readonly string mServer;
        // the installer is saved as {version}.exe: a version of this process's own, as other test runs may share the folder
        private static readonly string Version = "9.1." + System.Diagnostics.Process.GetCurrentProcess().Id;

        public GOUpdateTests()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            mServer = "http://127.0.0.1:" + port;
            mListener.Prefixes.Add(mServer + "/");
            mListener.Start();
            Task.Run(() => Serve());
        }

        // /ok/... serves the installer; anything else is the server's JSON 404
        private void Serve()
        {
            while (mListener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = mListener.GetContext(); } catch (Exception) { return; }
                lock (mRequests) mRequests.Add(ctx.Request.RawUrl);
                byte[] body = Installer;
                if (ctx.Request.Url.AbsolutePath.StartsWith("/ok/"))
                {
                    ctx.Response.ContentType = "application/octet-stream";
                }
                else
                {
                    ctx.Response.StatusCode = 404;
                    ctx.Response.ContentType = "application/json";
                    body = System.Text.Encoding.UTF8.GetBytes("{\"code\":\"404\",\"message\":\"not found\"}");
                }
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            mListener.Close();
        }

        private static CommandResultTO Update(string arg)
        {
            CommandResultTO result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            UpdateWorker worker = new UpdateWorker();
            worker.CommandComplete += r => { result = r; done.Set(); };
            // no SynchronizationContext: the worker's events come on pool threads, as under WPF's own thread
            Task.Run(() => worker.UpdateCommand(UpdateArgEntity.GetArgToUpdateArgEntity(new[] { arg })));
            Assert.True(done.WaitOne(30000), "UpdateWorker did not complete");
            return result;
        }

        [Fact]
        public void ServedInstallerEndsInSuccessWithItsPath()
        {
            CommandResultTO result = Update("normal|" + Version + "|" + mServer + "/ok/GOSetup.exe|WINDOWS|" + mServer);

            Assert.Equal(GOExCode.SUCCESS, result.code);
            Assert.Equal(Installer, File.ReadAllBytes((string)result.obj));
            File.Delete((string)result.obj);
        }

        [Fact]
        public void FailedDownUrlFallsBackToServerUrlWithDeviceType()
        {
            CommandResultTO result = Update("urgent|" + Version + "|/ok/GOSetup.exe|WINDOWS|" + mServer);

            Assert.Equal(GOExCode.SUCCESS, result.code);
            Assert.Contains("/ok/GOSetup.exe?deviceType=WINDOWS", mRequests);
            Assert.Equal(Installer, File.ReadAllBytes((string)result.obj));
            File.Delete((string)result.obj);
        }

        [Fact]
        public void BothUrlsFailingEndsInErrorCode()
        {
            CommandResultTO result = Update("normal|" + Version + "|/missing/GOSetup.exe|WINDOWS|" + mServer);

            Assert.Equal(GOExCode.ERR_C_WORKFLOW, result.code);
            Assert.Equal(new[] { "/missing/GOSetup.exe?deviceType=WINDOWS" }, mRequests.ToArray());
        }

        [Fact]
        public void ParsesTheUpdateArgument()
        {
            UpdateArgEntity arg = UpdateArgEntity.GetArgToUpdateArgEntity(new[] { "urgent|2.0.1|/down/GO.exe|WINDOWS|https://gw.example" });
            Assert.Equal(new[] { "urgent", "2.0.1", "/down/GO.exe", "WINDOWS", "https://gw.example" },
                new[] { arg.importance, arg.version, arg.downURL, arg.deviceType, arg.serverUrl });

            Assert.Throws<IndexOutOfRangeException>(() => UpdateArgEntity.GetArgToUpdateArgEntity(new[] { "urgent|2.0.1" }));
        }
    }
}
