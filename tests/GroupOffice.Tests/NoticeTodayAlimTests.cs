using GroupOffice.AlimTalk.TransObject;
using GroupOffice.AlimTalk.Worker;
using GroupOffice.Common;
using GroupOffice.Notice.TransObject;
using GroupOffice.Notice.Worker;
using GroupOffice.Today;
using GroupOffice.Today.TransObject;
using GroupOffice.Today.Worker;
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
    // notices, Today and alim talk workers against a local server that the program's host settings point at
    [Collection("server settings")]
    public class NoticeTodayAlimTests
    {
        // serves the replies in order, runs the calls, returns "METHOD rawUrl\nbody" of each request
        private static List<string> Serve(string[] replies, Action calls)
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            ApplicationConfigData.GetConfig().SetInitProtocal("http");
            ApplicationConfigData.GetConfig().SetHost("127.0.0.1:" + port);
            ApplicationConfigData.GetConfig().SetHostContext("/go");

            List<string> seen = new List<string>();
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                Thread server = new Thread(() =>
                {
                    try
                    {
                        foreach (string reply in replies)
                        {
                            HttpListenerContext ctx = listener.GetContext();
                            seen.Add(ctx.Request.HttpMethod + " " + ctx.Request.RawUrl + "\n" + new StreamReader(ctx.Request.InputStream).ReadToEnd());
                            byte[] bytes = Encoding.UTF8.GetBytes(reply);
                            ctx.Response.ContentType = "application/json";
                            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                            ctx.Response.Close();
                        }
                    }
                    catch (Exception) { }
                });
                server.IsBackground = true;
                server.Start();
                calls();
                server.Join(10000);
            }
            return seen;
        }

        private static CommandResultTO Run(WorkerBase worker, Action command)
        {
            CommandResultTO result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            worker.CommandComplete += (r) => { result = r; done.Set(); };
            command();
            Assert.True(done.WaitOne(10000));
            return result;
        }

        [Fact]
        public void NotiWorkerListsAPageMarksAllReadAndDeletesOne()
        {
            CommandResultTO list = null, readAll = null, delete = null;
            List<string> seen = Serve(new string[] {
                "{\"code\":\"200\",\"data\":[{\"id\":\"5\",\"sender\":\"Kim\",\"companyId\":\"1\",\"message\":\"approval\",\"createdAt\":\"2020-01-02T10:00:00.000+09:00\",\"linkUrl\":\"/app/approval/document/3\"}],\"page\":{\"lastPage\":\"true\"}}",
                "{\"code\":\"200\"}",
                "{\"code\":\"200\"}" }, () =>
            {
                NotiWorker w = new NotiWorker();
                list = Run(w, () => w.GetNotiCommand(new NoticeReqTO { page = "0", offset = "15" }));
                w = new NotiWorker();
                readAll = Run(w, () => w.ClearNoticeCommand());
                w = new NotiWorker();
                delete = Run(w, () => w.DeleteNoticeItemCommand("5"));
            });

            Assert.Equal(GOExCode.SUCCESS, list.code);
            NoticeTO notices = (NoticeTO)list.obj;
            Assert.Equal("/app/approval/document/3", notices.data[0].linkUrl);
            Assert.Equal("true", notices.page.lastPage);
            Assert.Equal(GOExCode.SUCCESS, readAll.code);
            Assert.Equal(GOExCode.SUCCESS, delete.code);
            Assert.Equal(new string[] { "GET /go/api/noti?page=0&offset=15", "GET /go/api/noti/my/readall", "DELETE /go/api/noti/my/5" },
                seen.ConvertAll(s => s.Split('\n')[0]).ToArray());
        }

        [Fact]
        public void TodayWorkerKeepsTodayAppsInSavedOrderAndSavesServerOrderWhenNoneIsSaved()
        {
            ApplicationCommonData.data.CurruntCompany.CompanyId = "1";
            ApplicationConfigData.GetConfig().SetTodaySequence("1", new List<string>());
            string menu = "{\"code\":\"200\",\"data\":{\"menuConfigModel\":[{\"appName\":\"contact\",\"koName\":\"주소록\"},{\"appName\":\"mail\",\"koName\":\"메일\",\"enName\":\"Mail\",\"url\":\"/app/mail\"},{\"appName\":\"calendar\",\"koName\":\"캘린더\",\"enName\":\"Calendar\"}]}}";
            CommandResultTO first = null, second = null;
            Serve(new string[] { menu, menu }, () =>
            {
                TodayWorker w = new TodayWorker();
                first = Run(w, () => w.GetHomeMenuCommand());
                ApplicationConfigData.GetConfig().SetTodaySequence("1", new List<string> { "mail", "calendar" });
                w = new TodayWorker();
                second = Run(w, () => w.GetHomeMenuCommand());
            });

            List<MobileMenu> menus = (List<MobileMenu>)first.obj;
            Assert.Equal(new string[] { "calendar", "mail" }, menus.ConvertAll(m => m.appName).ToArray());
            Assert.False(string.IsNullOrEmpty(menus[1].localViewName));
            menus = (List<MobileMenu>)second.obj;
            Assert.Equal(new string[] { "mail", "calendar" }, menus.ConvertAll(m => m.appName).ToArray());
            Assert.Equal("/app/mail", menus[0].url);
        }

        [Fact]
        public void TodayWorkerAsksMailWithTheSavedFiltersAndReadsTheMessages()
        {
            ApplicationConfigData.GetConfig().SetTodayMailBox("RECEIVE");
            ApplicationConfigData.GetConfig().SetTodayMailTerm("ALLDAY");
            ApplicationConfigData.GetConfig().SetTodayMailIsRead("ALL");
            CommandResultTO result = null;
            List<string> seen = Serve(new string[] { "{\"code\":\"200\",\"data\":{\"messageList\":[{\"id\":\"77\",\"subject\":\"hi\",\"folderFullName\":\"INBOX\"}]}}" }, () =>
            {
                TodayWorker w = new TodayWorker();
                result = Run(w, () => w.GetTodayMailCommand());
            });

            Assert.StartsWith("GET /go/api/mail/message/gadget/today?count=5&type=today&inbox=on&today=off&unseen=off&page=1", seen[0]);
            TodayMailTO mail = (TodayMailTO)result.obj;
            Assert.Equal("77", mail.data.messageList[0].id);
            Assert.Equal("INBOX", mail.data.messageList[0].folderFullName);
        }

        [Fact]
        public void AlimTalkWorkerListsAPageAndSendsToACircleWithItsTargets()
        {
            ApplicationCommonData.data.Xmpp.Resource = "go_pc_7_100";
            CommandResultTO list = null, sent = null;
            List<string> seen = Serve(new string[] {
                "{\"code\":\"200\",\"data\":[{\"messageId\":\"m1\",\"companyId\":\"1\",\"message\":\"hello\",\"recipientCount\":\"3\",\"confirmCount\":\"1\"}],\"page\":{\"page\":\"1\",\"offset\":\"20\",\"total\":\"21\"}}",
                "{\"code\":\"200\"}" }, () =>
            {
                AlimTalkWorker w = new AlimTalkWorker();
                list = Run(w, () => w.GetTalkListCommand(1, 20));
                CircleData target = new CircleData();
                target.nodes.Add(new CircleNodeData { nodeId = "10", nodeType = NodeType.subdepartment.ToString(), nodeValue = "Dev" });
                target.nodes.Add(new CircleNodeData { nodeId = "u2", nodeType = NodeType.user.ToString(), nodeValue = "Lee" });
                w = new AlimTalkWorker();
                sent = Run(w, () => w.SendPubsubCircleCommand("7", "hello all", target));
            });

            AlimTalkListTO talks = (AlimTalkListTO)list.obj;
            Assert.Equal("m1", talks.data[0].messageId);
            Assert.Equal("21", talks.page.total);
            Assert.StartsWith("GET /go/api/pubsub/message?page=1&offset=20\n", seen[0]);

            Assert.Equal(GOExCode.SUCCESS, sent.code);
            Assert.StartsWith("POST /go/api/pubsub/message\n", seen[1]);
            Assert.Contains("\"userSeq\":\"7\",\"message\":\"hello all\",\"resource\":\"go_pc_7_100\"", seen[1]);
            Assert.Contains("\"accessTarget\":{\"nodes\":[{\"nodeId\":\"10\",\"nodeType\":\"subdepartment\"", seen[1]);
            Assert.Contains("{\"nodeId\":\"u2\",\"nodeType\":\"user\"", seen[1]);
        }
    }
}
