/*
 * Drives the notice, Today and alim talk workers through Commands.Run against the local server
 * from WithLocalServer. Each test scripts that server either with InTurn, one canned JSON body per
 * request in order, or with a Reply function that answers every request. The tests then check the
 * transfer object each command returns and the method, URL or body of every recorded request. Some
 * tests first set shared program state: the company id, the saved Today order and mail filters,
 * and the XMPP resource. xUnit runs members of the same collection one after another, so that
 * state is not changed under them by the other tests in "server settings".
 */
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
using System.Linq;
using Xunit;

namespace GroupOffice.Tests
{
    // notices, Today and alim talk workers against a local server that the program's host settings point at
    [Collection("server settings")]
    public class NoticeTodayAlimTests : WithLocalServer
    {
        /// <summary>
        /// The "/go" given to the base is the path prefix of every recorded request, as in "GET
        /// /go/api/noti?page=0&amp;offset=15".
        /// </summary>
        public NoticeTodayAlimTests() : base("/go")
        {
        }


        [Fact]
        public void NotiWorkerListsAPageMarksAllReadAndDeletesOne()
        {
            // The first body is the one-item notice page that the list command parses, including
            // linkUrl and the page's lastPage flag. The second body is a bare success code.
            mServer.InTurn(
                "{\"code\":\"200\",\"data\":[{\"id\":\"5\",\"sender\":\"Kim\",\"companyId\":\"1\",\"message\":\"approval\",\"createdAt\":\"2020-01-02T10:00:00.000+09:00\",\"linkUrl\":\"/app/approval/document/3\"}],\"page\":{\"lastPage\":\"true\"}}",
                "{\"code\":\"200\"}");
            NotiWorker w = new NotiWorker();
            // page and offset pass into the query string unchanged; the first URL in the last
            // assertion shows page=0&offset=15.
            CommandResultTO list = Commands.Run(w, () => w.GetNotiCommand(new NoticeReqTO { page = "0", offset = "15" }));
            w = new NotiWorker();
            CommandResultTO readAll = Commands.Run(w, () => w.ClearNoticeCommand());
            w = new NotiWorker();
            CommandResultTO delete = Commands.Run(w, () => w.DeleteNoticeItemCommand("5"));

            Assert.Equal(GOExCode.SUCCESS, list.code);
            NoticeTO notices = (NoticeTO)list.obj;
            Assert.Equal("/app/approval/document/3", notices.data[0].linkUrl);
            Assert.Equal("true", notices.page.lastPage);
            Assert.Equal(GOExCode.SUCCESS, readAll.code);
            Assert.Equal(GOExCode.SUCCESS, delete.code);
            // The three requests are compared in order: the list, read-all sent as a GET, and a
            // delete whose last path segment is the notice id "5".
            Assert.Equal(new string[] { "GET /go/api/noti?page=0&offset=15", "GET /go/api/noti/my/readall", "DELETE /go/api/noti/my/5" },
                mServer.Requests.ConvertAll(r => r.Method + " " + r.RawUrl).ToArray());
        }

        [Fact]
        public void TodayWorkerKeepsTodayAppsInSavedOrderAndSavesServerOrderWhenNoneIsSaved()
        {
            // Company "1" with an empty saved Today order makes the first call the case where
            // nothing is saved for this company.
            ApplicationCommonData.data.CurruntCompany.CompanyId = "1";
            ApplicationConfigData.GetConfig().SetTodaySequence("1", new List<string>());
            string menu = "{\"code\":\"200\",\"data\":{\"menuConfigModel\":[{\"appName\":\"contact\",\"koName\":\"주소록\"},{\"appName\":\"mail\",\"koName\":\"메일\",\"enName\":\"Mail\",\"url\":\"/app/mail\"},{\"appName\":\"calendar\",\"koName\":\"캘린더\",\"enName\":\"Calendar\"}]}}";
            // Every request gets the same menu: contact, mail and calendar, in that order, and
            // only mail carries a url.
            mServer.Reply = (req) => menu;
            TodayWorker w = new TodayWorker();
            CommandResultTO first = Commands.Run(w, () => w.GetHomeMenuCommand());
            // The Today order is now saved as mail, calendar, and the second call must return
            // exactly this order.
            ApplicationConfigData.GetConfig().SetTodaySequence("1", new List<string> { "mail", "calendar" });
            w = new TodayWorker();
            CommandResultTO second = Commands.Run(w, () => w.GetHomeMenuCommand());

            List<MobileMenu> menus = (List<MobileMenu>)first.obj;
            // With no saved order, the result leaves out contact and puts calendar before mail.
            // Index 1 (mail) must carry a non-empty local view name.
            Assert.Equal(new string[] { "calendar", "mail" }, menus.ConvertAll(m => m.appName).ToArray());
            Assert.False(string.IsNullOrEmpty(menus[1].localViewName));
            menus = (List<MobileMenu>)second.obj;
            Assert.Equal(new string[] { "mail", "calendar" }, menus.ConvertAll(m => m.appName).ToArray());
            // The url from the server's mail entry is carried into the menu item.
            Assert.Equal("/app/mail", menus[0].url);
        }

        [Fact]
        public void TodayWorkerAsksMailWithTheSavedFiltersAndReadsTheMessages()
        {
            // The three saved filters must come out in the query below as inbox=on (mailbox
            // RECEIVE), today=off (term ALLDAY) and unseen=off (read state ALL).
            ApplicationConfigData.GetConfig().SetTodayMailBox("RECEIVE");
            ApplicationConfigData.GetConfig().SetTodayMailTerm("ALLDAY");
            ApplicationConfigData.GetConfig().SetTodayMailIsRead("ALL");
            mServer.Reply = (req) => "{\"code\":\"200\",\"data\":{\"messageList\":[{\"id\":\"77\",\"subject\":\"hi\",\"folderFullName\":\"INBOX\"}]}}";
            TodayWorker w = new TodayWorker();
            CommandResultTO result = Commands.Run(w, () => w.GetTodayMailCommand());

            // StartsWith is used because the recorded request's text continues past the URL. The
            // command itself adds count=5, type=today and page=1.
            Assert.StartsWith("GET /go/api/mail/message/gadget/today?count=5&type=today&inbox=on&today=off&unseen=off&page=1", mServer.Requests.Single().ToString());
            TodayMailTO mail = (TodayMailTO)result.obj;
            Assert.Equal("77", mail.data.messageList[0].id);
            Assert.Equal("INBOX", mail.data.messageList[0].folderFullName);
        }

        [Fact]
        public void AlimTalkWorkerListsAPageAndSendsToACircleWithItsTargets()
        {
            // This resource is expected back, unchanged, as the "resource" field of the posted
            // message.
            ApplicationCommonData.data.Xmpp.Resource = "go_pc_7_100";
            // The first body is the list page, with a total of 21 against an offset of 20. The
            // second body is the bare success the POST needs.
            mServer.InTurn(
                "{\"code\":\"200\",\"data\":[{\"messageId\":\"m1\",\"companyId\":\"1\",\"message\":\"hello\",\"recipientCount\":\"3\",\"confirmCount\":\"1\"}],\"page\":{\"page\":\"1\",\"offset\":\"20\",\"total\":\"21\"}}",
                "{\"code\":\"200\"}");
            AlimTalkWorker w = new AlimTalkWorker();
            CommandResultTO list = Commands.Run(w, () => w.GetTalkListCommand(1, 20));
            CircleData target = new CircleData();
            // nodeType is the enum member's name, so the posted body is expected to hold
            // "subdepartment" and "user" as strings.
            target.nodes.Add(new CircleNodeData { nodeId = "10", nodeType = NodeType.subdepartment.ToString(), nodeValue = "Dev" });
            target.nodes.Add(new CircleNodeData { nodeId = "u2", nodeType = NodeType.user.ToString(), nodeValue = "Lee" });
            w = new AlimTalkWorker();
            CommandResultTO sent = Commands.Run(w, () => w.SendPubsubCircleCommand("7", "hello all", target));
            // Each recorded request's text starts with the method and URL followed by a newline,
            // and it contains the body; the asserts below match against both parts.
            List<string> seen = mServer.Requests.ConvertAll(r => r.ToString());

            AlimTalkListTO talks = (AlimTalkListTO)list.obj;
            Assert.Equal("m1", talks.data[0].messageId);
            Assert.Equal("21", talks.page.total);
            Assert.StartsWith("GET /go/api/pubsub/message?page=1&offset=20\n", seen[0]);

            Assert.Equal(GOExCode.SUCCESS, sent.code);
            Assert.StartsWith("POST /go/api/pubsub/message\n", seen[1]);
            // userSeq comes from the first argument and message from the second, followed by the
            // resource set above, in this field order.
            Assert.Contains("\"userSeq\":\"7\",\"message\":\"hello all\",\"resource\":\"go_pc_7_100\"", seen[1]);
            // The circle is posted as accessTarget, with its nodes in the order they were added.
            Assert.Contains("\"accessTarget\":{\"nodes\":[{\"nodeId\":\"10\",\"nodeType\":\"subdepartment\"", seen[1]);
            Assert.Contains("{\"nodeId\":\"u2\",\"nodeType\":\"user\"", seen[1]);
        }
    }
}
