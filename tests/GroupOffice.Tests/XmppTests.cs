/*
 * Runs the program's XmppService against a real prosody process that is started once for the
 * "Xmpp" collection, whose tests never run in parallel. ProsodyServer registers two accounts. The
 * GroupOffice user's password is EncryptRule.encryptChatRule applied to the login id, and the
 * plain peer account is used by a second agsXMPP client. Login builds a service, opens it and
 * blocks until the first connection result arrives. The tests then drive presence, chat and
 * headline messages, a resource conflict and a failed first connection. They check the outcome by
 * polling with WaitFor rather than sleeping for a fixed time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Threading;
using agsXMPP;
using GroupOffice.Common;
using GroupOffice.Main;
using GroupOffice.Organization.Model;
using GroupOffice.Service;
using GroupOffice.Service.TransObject;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Repository.Hierarchy;
using Xunit;

namespace GroupOffice.Tests
{
    /// <summary>prosody on 127.0.0.1 (a free port) with its own config, pidfile, data and log in a temp dir.</summary>
    public class ProsodyServer : IDisposable
    {
        /// <summary>
        /// RepId is the GroupOffice user's XMPP node. LoginId is not the password itself: the
        /// account is registered with its encrypted form.
        /// </summary>
        public const string Domain = "localhost";
        public const string RepId = "1001", LoginId = "hong", PeerId = "1002", PeerPassword = "peer-pass";

        public readonly int Port;
        private readonly string mDir;
        private readonly Process mProsody;

        public ProsodyServer()
        {
            // A unique temp directory means no two instances share a config, pidfile or data.
            mDir = Path.Combine(Path.GetTempPath(), "go-prosody-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(mDir, "data"));
            Port = LocalServer.FreePort();

            string config = Path.Combine(mDir, "prosody.cfg.lua");
            // The template beside the test assembly gets its @DIR@ and @PORT@ placeholders
            // replaced before prosody reads it.
            File.WriteAllText(config, File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(ProsodyServer).Assembly.Location), "Xmpp", "prosody.cfg.lua"))
                .Replace("@DIR@", mDir).Replace("@PORT@", Port.ToString()));
            // Both accounts are registered before the server starts, and Run fails the fixture if
            // prosodyctl exits with a nonzero code.
            Run("prosodyctl", "--config " + config + " register " + RepId + " " + Domain + " " + EncryptRule.encryptChatRule(LoginId));
            Run("prosodyctl", "--config " + config + " register " + PeerId + " " + Domain + " " + PeerPassword);
            // -F keeps prosody in the foreground, so this Process is the server itself and Dispose
            // can kill it.
            mProsody = Process.Start(new ProcessStartInfo("prosody", "-F --config " + config) { UseShellExecute = false });
            // This loop polls the port. Up to 100 failed connects are retried 100 ms apart, about
            // 10 s in all, and the 101st failure is not caught, so it fails the fixture.
            for (int i = 0; ; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", Port).Close();
                    break;
                }
                catch (SocketException) when (i < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private static void Run(string file, string args)
        {
            // stderr is read to its end before WaitForExit so that a full pipe cannot block the
            // child while the test waits for it.
            Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardError = true });
            p.StandardError.ReadToEnd();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }

        /// <summary>a second client (not GroupOffice) logged in, with its initial presence sent</summary>
        public XmppClientConnection Connect(string user, string password, string resource)
        {
            XmppClientConnection con = new XmppClientConnection { ConnectServer = "127.0.0.1", Port = Port, Server = Domain, Username = user, Password = password, Resource = resource };
            ManualResetEvent login = new ManualResetEvent(false);
            // The presence is sent inside OnLogin, so when Connect returns, the client is already
            // visible to other sessions; the wait is bounded at 10 s.
            con.OnLogin += sender => { con.SendMyPresence(); login.Set(); };
            con.Open();
            Assert.True(login.WaitOne(10000));
            return con;
        }

        public void Dispose()
        {
            // Kill is skipped if prosody has already exited. The temp directory, with its data and
            // log, is then deleted recursively.
            if (!mProsody.HasExited)
            {
                mProsody.Kill();
                mProsody.WaitForExit();
            }
            Directory.Delete(mDir, true);
        }
    }

    /// <summary>
    /// xUnit creates one ProsodyServer for every test in the "Xmpp" collection and disposes it
    /// after the last one; these tests never run in parallel.
    /// </summary>
    [CollectionDefinition("Xmpp", DisableParallelization = true)]
    public class XmppCollection : ICollectionFixture<ProsodyServer>
    {
    }

    [Collection("Xmpp")]
    public class XmppTests
    {
        private readonly ProsodyServer mServer;

        public XmppTests(ProsodyServer server)
        {
            mServer = server;
            ApplicationCommonData.data.IsLock = false;
            ApplicationCommonData.data.My.RepId = ProsodyServer.RepId;
            ApplicationCommonData.data.Xmpp.XmppDomain = ProsodyServer.Domain;
            ApplicationCommonData.data.Xmpp.XmppHost = "127.0.0.1";
            ApplicationConfigData.GetConfig().SetXmppPort(server.Port.ToString());
            ApplicationConfigData.GetConfig().SetMobileAlimFlag(false);
            ApplicationConfigData.GetConfig().SetMobileAlimIdleMin("5");
            ApplicationConfigData.GetConfig().SetAwayUseFlag(false);
        }

        /// <summary>what LoginWorker.StartXmppService does: open, wait for the connection result</summary>
        private static XmppService Login(string loginId, out XmppConnectionResult result)
        {
            // RepUserLoginId is set to the same id the service is built with.
            ApplicationCommonData.data.RepUserLoginId = loginId;
            XmppService xms = new XmppService(loginId);
            XmppConnectionResult got = XmppConnectionResult.None;
            AutoResetEvent done = new AutoResetEvent(false);
            // Only the first result sets done, and Login waits at most 10 s for it. The connection
            // delegates are cleared afterwards, and later tests attach their own handlers.
            xms.OnXmppConnectionResult += xcr => { got = xcr; done.Set(); };
            xms.open();
            Assert.True(done.WaitOne(10000));
            xms.ClearConnectionDelegate();
            result = got;
            return xms;
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls up to 100 times, 100 ms apart, then checks the condition once more, so a
            // timeout fails the test.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }

        [Fact]
        public void LogsInAndReportsSessionStarted_WrongPasswordReportsAuthError()
        {
            XmppConnectionResult result;
            // Only LoginId authenticates, because the server holds its encrypted form. Any other
            // login id encrypts to a different password, and the result is AUTH_ERROR.
            Login(ProsodyServer.LoginId, out result).close();
            Assert.Equal(XmppConnectionResult.StartSession, result);

            Login("not-" + ProsodyServer.LoginId, out result).close();
            Assert.Equal(XmppConnectionResult.AUTH_ERROR, result);
        }

        [Fact]
        public void PresenceOfAnotherClientUpdatesThatUsersInfo()
        {
            // The peer must be in UsersInfoMap under its id for presence to update this instance.
            // The entry is removed in finally so that later tests do not see it.
            UserInfoModel peer = new UserInfoModel { UserId = ProsodyServer.PeerId, RepId = ProsodyServer.PeerId };
            UsersInfoMap.Instance().usersInfoMap[ProsodyServer.PeerId] = peer;
            XmppConnectionResult result;
            XmppService xms = Login(ProsodyServer.LoginId, out result);
            XmppClientConnection other = mServer.Connect(ProsodyServer.PeerId, ProsodyServer.PeerPassword, "go_pc_1002_100");
            try
            {
                // Presence is sent directly to the full JID, using the resource the service holds
                // after login.
                string to = ProsodyServer.RepId + "@" + ProsodyServer.Domain + "/" + ApplicationCommonData.data.Xmpp.Resource;
                other.Send("<presence to='" + to + "'><show>away</show></presence>");
                // <show>away</show> sets the PC flag to Away and records the device under the
                // peer's resource.
                WaitFor(() => peer.PcConnectFlag == XmppPresenceType.Away);
                Assert.Equal(XmppPresenceType.Away, peer.PCConnectDevices["go_pc_1002_100"]);

                // An unavailable presence from the only device sets the PC flag to Offline and
                // leaves no devices.
                other.Send("<presence to='" + to + "' type='unavailable'/>");
                WaitFor(() => peer.PcConnectFlag == XmppPresenceType.Offline);
                Assert.Equal(0, peer.PCConnectDevices.Count);
            }
            finally
            {
                other.Close();
                xms.close();
                UsersInfoMap.Instance().usersInfoMap.Remove(ProsodyServer.PeerId);
            }
        }

        [Fact]
        public void ChatMessageReachesTheDispatcherAsChatMessageTO_HeadlineReachesTheTaskBarAsNotiMessageTO()
        {
            // Log events are captured in memory so that the ChatMessageTO the service hands on can
            // be read back as text.
            MemoryAppender log = new MemoryAppender();
            BasicConfigurator.Configure(log);
            NotiMessageTO noti = null;
            TaskBarNotiEventHandler.TaskBarNotiEvent onNoti = obj => noti = obj as NotiMessageTO;
            TaskBarNotiEventHandler.Instance().XmppNotify += onNoti;
            XmppConnectionResult result;
            XmppService xms = Login(ProsodyServer.LoginId, out result);
            XmppClientConnection other = mServer.Connect(ProsodyServer.PeerId, ProsodyServer.PeerPassword, "go_mobile_1002");
            try
            {
                // Both messages go to the bare JID, without a resource.
                string to = ProsodyServer.RepId + "@" + ProsodyServer.Domain;
                string chat = "{\"type\":\"chat\",\"subtype\":\"single\",\"from\":{\"userSeq\":\"1002\",\"userName\":\"Kim\"},"
                    + "\"toSeq\":\"1001\",\"messageId\":\"m-7\",\"message\":\"hello\",\"resource\":\"go_mobile_1002\",\"usePush\":\"true\"}";
                // The JSON is escaped as XML text so that its quotes and any markup characters
                // reach the service unchanged in the body.
                other.Send("<message type='chat' to='" + to + "'><body>" + SecurityElement.Escape(chat) + "</body></message>");
                other.Send("<message type='headline' to='" + to + "'><body>" + SecurityElement.Escape("{\"type\":\"auth\",\"sessionId\":\"S-9\"}") + "</body></message>");

                // The dispatcher's windows are WPF, which Mono lacks: the ChatMessageTO handed to it is the one logged.
                WaitFor(() => log.GetEvents().Any(e => e.RenderedMessage.Contains("XmppBody ::")));
                // The logged message lists the ChatMessageTO's fields in this form, with from
                // reduced to the userSeq.
                Assert.Contains("type=chat, subtype=single, from=1002, toSeq=1001, messageId=m-7, resource=go_mobile_1002",
                    log.GetEvents().First(e => e.RenderedMessage.Contains("XmppBody ::")).RenderedMessage);
                // The headline's JSON arrives as a NotiMessageTO whose type and sessionId are
                // copied from the body.
                WaitFor(() => noti != null);
                Assert.Equal("auth", noti.type);
                Assert.Equal("S-9", noti.sessionId);
            }
            finally
            {
                other.Close();
                xms.close();
                // The handler and the appender are both shared across the program, so they are
                // detached even when an assertion fails.
                TaskBarNotiEventHandler.Instance().XmppNotify -= onNoti;
                ((Hierarchy)LogManager.GetRepository()).Root.RemoveAppender(log);
            }
        }

        [Fact]
        public void SecondLoginWithTheSameResourceClosesTheFirstAsConflict()
        {
            XmppConnectionResult result;
            XmppService xms = Login(ProsodyServer.LoginId, out result);
            XmppConnectionCloseType? closed = null;
            // The close handler is attached before StartXmppEvent so that a close reported right
            // after it starts cannot be missed.
            xms.OnNetworkConnectionClose += xcct => closed = xcct;
            xms.StartXmppEvent();
            // A second client logs in as the same user with the same password and resource. The
            // service must report the first session's close as Conflict.
            XmppClientConnection second = mServer.Connect(ProsodyServer.RepId, EncryptRule.encryptChatRule(ProsodyServer.LoginId), ApplicationCommonData.data.Xmpp.Resource);
            try
            {
                WaitFor(() => closed != null);
                Assert.Equal(XmppConnectionCloseType.Conflict, closed);
            }
            finally
            {
                second.Close();
                xms.close();
            }
        }

        // the XMPP port first answers as a web server would: the connection fails (OnError) and is dropped; open() makes
        // a new one, and that one is watched, not the closed one
        [Fact]
        public void ConnectionReopenedAfterAnErrorIsTheOneWatched()
        {
            // Port 0 lets the OS pick a free loopback port. The thread answers one connection with
            // an HTTP 400 and keeps it open for 2 s.
            TcpListener web = new TcpListener(IPAddress.Loopback, 0);
            web.Start();
            new Thread(() =>
            {
                using (TcpClient client = web.AcceptTcpClient())
                {
                    byte[] reply = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 400 Bad Request\r\n\r\n");
                    client.GetStream().Write(reply, 0, reply.Length);
                    Thread.Sleep(2000);
                }
            }) { IsBackground = true }.Start();
            ApplicationConfigData.GetConfig().SetXmppPort(((IPEndPoint)web.LocalEndpoint).Port.ToString());
            XmppConnectionResult result;
            XmppService xms = Login(ProsodyServer.LoginId, out result);
            // The first connection must end in SOCKET_ERROR; the 500 ms sleep gives OnError time
            // to drop the connection after it reports.
            web.Stop();
            Assert.Equal(XmppConnectionResult.SOCKET_ERROR, result);
            Thread.Sleep(500); // OnError drops the connection after reporting

            // The port goes back to prosody, and a new result handler is attached, since Login
            // cleared the connection delegates.
            ApplicationConfigData.GetConfig().SetXmppPort(mServer.Port.ToString());
            AutoResetEvent done = new AutoResetEvent(false);
            xms.OnXmppConnectionResult += xcr => { result = xcr; done.Set(); };
            xms.open();
            XmppConnectionCloseType? closed = null;
            try
            {
                Assert.True(done.WaitOne(10000));
                Assert.Equal(XmppConnectionResult.StartSession, result);
                xms.OnNetworkConnectionClose += xcct => closed = xcct;
                xms.StartXmppEvent();
                // The 3 s wait must stay longer than one watch interval; no close may be reported
                // for the connection that was reopened.
                Thread.Sleep(3000); // the watcher looks every 2 s
                Assert.Null(closed);
            }
            finally
            {
                xms.close();
            }
        }
    }
}
