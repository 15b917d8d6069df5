/*
 * Drives the chat workers against a local HTTP server that records each request and answers with
 * scripted JSON. The tests cover sending text to a buddy or a room, creating a room on a group's
 * first message, keeping failed sends in the local SQLite store, history, search and range pages,
 * member and room operations, link previews and the recent chat list. Send tests wait for a
 * ChatSendWorker's SendComplete event and then cancel the worker. The other tests run a ChatWorker
 * command through Commands.Run. Each test checks the decoded result and the method, path, query
 * and form of the requests the server saw.
 */
using GroupOffice.Chat.Data;
using GroupOffice.Chat.TransObject;
using GroupOffice.Chat.Worker;
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Common.Sqlite;
using GroupOffice.Define;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xunit;

namespace GroupOffice.Tests
{
    // the local server's host settings are global: the test classes that change them share a collection
    [Collection("server settings")]
    public class ChatTests : WithLocalServer
    {

        public ChatTests()
        {
            // Every test starts with this XMPP resource, which the buddy send is expected to post
            // as its resource field.
            ApplicationCommonData.data.Xmpp.Resource = "go_pc_7_123";
        }

        // a parameter sent once or as a list (repeated key or comma separated)
        private static string[] Values(NameValueCollection form, string key)
        {
            // Splitting on commas accepts both encodings: memberSeq=11&memberSeq=12 and
            // memberSeq=11,12 both give {"11","12"}. A missing key gives an empty array, not null.
            return (form.GetValues(key) ?? new string[0]).SelectMany(v => v.Split(',')).ToArray();
        }

        private static CommandResultTO Send(ChatSendWorker worker, Action start)
        {
            // The handler is attached before start runs so that an early completion is not missed,
            // and the worker is cancelled once the first completion has arrived.
            CommandResultTO result = Commands.Wait<CommandResultTO>(done => { worker.SendComplete += (r) => done(r); start(); });
            worker.CancelWorker();
            return result;
        }

        private static SendMessageEntity TextEntity(string cid, string chatSeq, string text)
        {
            // Builds a text message from user 7 already in the Sending state; its Cid is what the
            // server receives as cmid.
            SendMessageEntity sme = new SendMessageEntity();
            sme.Cid = cid;
            sme.ChatSeq = chatSeq;
            sme.Message = text;
            sme.MessageType = SendMessageType.Text;
            sme.SendState = SendMessageStatus.Sending;
            sme.SendUserSeq = "7";
            sme.SendUserName = "홍길동";
            sme.CreatedTime = "2026-12-10T09:00:00.000+09:00";
            return sme;
        }

        /// <summary>
        /// Runs one SQLite task through Commands.Sqlite and returns what it produced, which the
        /// caller casts.
        /// </summary>
        private static object Sqlite(Action<ChatSqliteTask> start)
        {
            return Commands.Sqlite(start);
        }

        // the chat table as the program creates it (SqliteData.CREATE_TABLE_CHAT), without dropping the others
        [Fact]
        public void TextToABuddyIsPostedOnceEncodedAndGetsTheServersMessageId()
        {
            // Every request gets the same success reply with message id m901.
            mServer.Reply = (req) => "{\"code\":\"" + GOExCode.SUCCESS + "\",\"data\":{\"messageId\":\"m901\"}}";
            ChatSendWorker worker = new ChatSendWorker(ChatType.single, "42");
            // The text holds Hangul, &, = and %, so a form body that was not encoded properly
            // would split or garble the message field.
            CommandResultTO result = Send(worker, () => worker.SendMessageBuddyCommand(TextEntity("1765400000000", "42", "안녕 a&b=c 100%")));

            Assert.Equal(GOExCode.SUCCESS, result.code);
            SendMessageEntity sent = (SendMessageEntity)result.obj;
            Assert.Equal("m901", sent.MessageId);
            // A success from the server leaves the message in SemiSuccess, not a final state.
            Assert.Equal(SendMessageStatus.SemiSuccess, sent.SendState);
            // Single fails if the message was posted more than once.
            LocalServer.Request sentReq = mServer.Requests.Single();
            Assert.Equal("POST", sentReq.Method);
            Assert.EndsWith(UrlManager.URL_CHAT_BUDDY + "/42", sentReq.Path);
            Assert.Equal("안녕 a&b=c 100%", sentReq.Form["message"]);
            Assert.Equal("1765400000000", sentReq.Form["cmid"]);
            Assert.Equal("7", sentReq.Form["userSeq"]);
            // The resource set in the constructor travels with the message.
            Assert.Equal("go_pc_7_123", sentReq.Form["resource"]);
        }

        [Fact]
        public void FirstMessageOfANewGroupCreatesTheRoomWithItsMembersThenPostsToIt()
        {
            // The room-creation URL answers with room 555, and every other post answers with
            // message m1.
            mServer.Reply = (req) => req.Path.EndsWith(UrlManager.URL_CHAT_ROOMS)
                ? "{\"code\":\"" + GOExCode.SUCCESS + "\",\"data\":{\"roomSeq\":\"555\"}}"
                : "{\"code\":\"" + GOExCode.SUCCESS + "\",\"data\":{\"messageId\":\"m1\"}}";
            // There is no chat sequence yet, because the room does not exist until the first
            // message creates it.
            ChatSendWorker worker = new ChatSendWorker(ChatType.room, null);
            CreateRoomReqTO members = null;
            CommandResultTO result = Send(worker, () =>
            {
                SendMessageEntity sme = TextEntity("1765400000001", null, "hello");
                worker.SendMessageRoomCommand(sme, new List<Chat.Model.ChatMemberModelItem>
                {
                    new Chat.Model.ChatMemberModelItem { memberSeq = "11" },
                    new Chat.Model.ChatMemberModelItem { memberSeq = "12" }
                });
                // This is read inside start, after the command was issued, to see the creation
                // request the worker attached to the message.
                members = (CreateRoomReqTO)sme.ReqMemberObject;
            });

            Assert.Equal(GOExCode.SUCCESS, result.code);
            // The message comes back bound to the newly created room.
            Assert.Equal("555", ((SendMessageEntity)result.obj).ChatSeq);
            Assert.Equal(new[] { "11", "12" }, members.memberSeq);
            Assert.Equal(2, mServer.Requests.Count);
            Assert.EndsWith(UrlManager.URL_CHAT_ROOMS, mServer.Requests[0].Path);
            Assert.Equal(new[] { "11", "12" }, Values(mServer.Requests[0].Form, "memberSeq"));
            // The second request posts the text to the new room 555, so creation comes before
            // posting.
            Assert.EndsWith(UrlManager.URL_CHAT_ROOM + "/555", mServer.Requests[1].Path);
            Assert.Equal("hello", mServer.Requests[1].Form["message"]);
        }

        [Fact]
        public void ARoomThatCouldNotBeCreatedFailsItsMessageAndTheNextIsStillSent()
        {
            // the first room creation gets an empty reply (unreadable), then the room and the message are made
            mServer.InTurn("", "{\"code\":\"" + GOExCode.SUCCESS + "\",\"data\":{\"roomSeq\":\"556\"}}",
                "{\"code\":\"" + GOExCode.SUCCESS + "\",\"data\":{\"messageId\":\"m2\"}}");
            // Both messages share this one-member list.
            List<Chat.Model.ChatMemberModelItem> members = new List<Chat.Model.ChatMemberModelItem> { new Chat.Model.ChatMemberModelItem { memberSeq = "11" } };
            // Both messages go through one worker, so the failure of the first must not stop the
            // second.
            ChatSendWorker worker = new ChatSendWorker(ChatType.room, null);
            List<CommandResultTO> results = new List<CommandResultTO>();
            Commands.Wait<CommandResultTO>(done =>
            {
                // Completions are collected under a lock, and the wait ends at the second one.
                worker.SendComplete += (r) => { lock (results) { results.Add(r); if (results.Count == 2) done(r); } };
                worker.SendMessageRoomCommand(TextEntity("1765400000004", null, "first"), members);
                worker.SendMessageRoomCommand(TextEntity("1765400000005", null, "second"), members);
            });
            worker.CancelWorker();

            // The empty first reply cannot be parsed as JSON, so the first message ends with
            // ERR_C_JSONPARSER and state Fail.
            Assert.Equal(GOExCode.ERR_C_JSONPARSER, results[0].code);
            Assert.Equal(SendMessageStatus.Fail, ((SendMessageEntity)results[0].obj).SendState);
            Assert.Equal(GOExCode.SUCCESS, results[1].code);
            Assert.Equal("556", ((SendMessageEntity)results[1].obj).ChatSeq);
            // Requests[2] is the post of the second message, made after the failed creation and
            // the successful one.
            Assert.Equal("second", mServer.Requests[2].Form["message"]);
        }

        [Fact]
        public void FailedSendIsKeptForItsChatAndOfferedAgainUntilDeleted()
        {
            // The server refuses with ERR_S_BAD_REQUEST; the result carries that code and the
            // message in state Fail.
            mServer.Reply = (req) => "{\"code\":\"" + GOExCode.ERR_S_BAD_REQUEST + "\",\"name\":\"x\",\"message\":\"refused\"}";
            ChatSendWorker worker = new ChatSendWorker(ChatType.room, "77");
            CommandResultTO result = Send(worker, () => worker.SendMessageRoomCommand(TextEntity("1765400000002", "77", "not delivered"), null));
            Assert.Equal(GOExCode.ERR_S_BAD_REQUEST, result.code);
            SendMessageEntity failed = (SendMessageEntity)result.obj;
            Assert.Equal(SendMessageStatus.Fail, failed.SendState);

            // as SendMessageMgt.SendTextComplete and ChatHistoryController.GetSendFailMessage do
            new SqliteData().CheckDatabaseVersion();
            // The failed message is stored as a room message, and another message for the same
            // chat 77 is stored as single, to show that the lookup filters by type.
            Sqlite(t => t.InsertSendFailMessage(failed, ChatType.room));
            Sqlite(t => t.InsertSendFailMessage(TextEntity("1765400000003", "77", "other chat type"), ChatType.single));

            // Only the room entries for chat 77 are offered, and the stored message comes back
            // with its text, type and Fail state.
            List<SendMessageEntity> offered = (List<SendMessageEntity>)Sqlite(t => t.GetSendFailMessage("77", ChatType.room));
            SendMessageEntity again = offered.Single(m => m.Cid == "1765400000002");
            Assert.Equal("not delivered", again.Message);
            Assert.Equal(SendMessageType.Text, again.MessageType);
            Assert.Equal(SendMessageStatus.Fail, again.SendState);
            Assert.DoesNotContain(offered, m => m.Cid == "1765400000003");

            // Deleting takes the Cid, the chat and the type, and afterwards the message is no
            // longer offered.
            Sqlite(t => t.DeleteSendFailMessage("1765400000002", "77", ChatType.room));
            offered = (List<SendMessageEntity>)Sqlite(t => t.GetSendFailMessage("77", ChatType.room));
            Assert.DoesNotContain(offered, m => m.Cid == "1765400000002");
            // The single-type entry is removed too, so the store keeps nothing from this test.
            Sqlite(t => t.DeleteSendFailMessage("1765400000003", "77", ChatType.single));
        }

        [Fact]
        public void HistoryOfARoomIsReadWithItsRoomNamePushFlagAndAttachments()
        {
            // The room name and push flag come in extParameter. The first item's confirmUsers is a
            // list, and the second item's attachment size is a JSON number.
            mServer.Reply = (req) => "{\"code\":\"" + GOExCode.SUCCESS + "\",\"extParameter\":{\"chatRoomName\":\"기획팀\",\"usePush\":false},\"data\":["
                + "{\"messageId\":\"101\",\"message\":\"hi\",\"messageType\":\"TEXT\",\"createdAt\":\"2026-12-10T09:00:00.000+09:00\",\"sendUserSeq\":\"3\",\"needConfirmCount\":\"1\",\"confirmUsers\":[\"4\"]},"
                + "{\"messageId\":\"102\",\"message\":\"plan.hwp\",\"messageType\":\"SENDFILE\",\"createdAt\":\"2026-12-10T09:01:00.000+09:00\",\"sendUserSeq\":\"4\",\"attache\":{\"id\":\"a1\",\"name\":\"plan.hwp\",\"size\":2048,\"thumbSmall\":\"\"}}]}";
            ChatWorker worker = new ChatWorker();
            CommandResultTO result = Commands.Run(worker, () => worker.GetChatHistoryCommand("55", "15", "", "9", ChatType.room));

            ChatHistoryTO history = (ChatHistoryTO)result.obj;
            Assert.Equal("기획팀", history.extParameter.chatRoomName);
            Assert.False(history.extParameter.usePush);
            Assert.Equal(new[] { "101", "102" }, history.data.Select(d => d.messageId));
            Assert.Equal(new[] { "4" }, history.data[0].confirmUsers);
            // The numeric size 2048 must be read into the string property as "2048".
            Assert.Equal("2048", history.data[1].attache.size);
            LocalServer.Request sentReq = mServer.Requests.Single();
            // History is a GET on the room URL, with page size and user in the query.
            Assert.Equal("GET", sentReq.Method);
            Assert.EndsWith(UrlManager.URL_CHAT_ROOM + "/55", sentReq.Path);
            Assert.Equal("15", sentReq.Query["size"]);
            Assert.Equal("9", sentReq.Query["userSeq"]);
        }

        [Fact]
        public void HistoryAroundASearchHitAndASearchPageAreAskedOfTheChat()
        {
            // One canned reply serves both the search and the range request.
            mServer.Reply = (req) => "{\"code\":\"" + GOExCode.SUCCESS + "\",\"data\":[{\"messageId\":\"300\",\"message\":\"회의 시간\",\"createdAt\":\"2026-12-10T09:00:00.000+09:00\",\"sendUserSeq\":\"3\"}]}";
            ChatWorker search = new ChatWorker();
            // ChatType.room + "" passes the enum's name, which the query then shows as
            // roomType=room.
            CommandResultTO found = Commands.Run(search, () => search.SearchChatCommand("20", "1", "회의", ChatType.room + "", "55"));
            Assert.Equal("300", ((ChatHistoryTO)found.obj).data[0].messageId);

            ChatWorker range = new ChatWorker();
            // center asks for the messages around message 300, the hit the search found.
            CommandResultTO around = Commands.Run(range, () => range.RangeChatHistoryCommand("55", ChatType.room, ChatHistoryRangeArrow.center, "300", 15, "9"));
            Assert.Equal(GOExCode.SUCCESS, around.code);

            // The search and range requests go to paths under /api/chat/55 with their parameters
            // in the query.
            Assert.Equal("/api/chat/55/search", mServer.Requests[0].Path);
            Assert.Equal("회의", mServer.Requests[0].Query["keyword"]);
            Assert.Equal("1", mServer.Requests[0].Query["page"]);
            Assert.Equal("20", mServer.Requests[0].Query["offset"]);
            Assert.Equal("room", mServer.Requests[0].Query["roomType"]);
            Assert.Equal("/api/chat/55/range", mServer.Requests[1].Path);
            Assert.Equal("center", mServer.Requests[1].Query["arrow"]);
            Assert.Equal("300", mServer.Requests[1].Query["criteriaMessageId"]);
            Assert.Equal("room", mServer.Requests[1].Query["roomType"]);
        }

        [Fact]
        public void InviteLeaveKickoutRenameAndReadReceiptGoToTheirUrls()
        {
            // Two buddies are invited, and the form is expected to list both under buddySeq.
            InvitedRoomReqTO invite = new InvitedRoomReqTO();
            invite.buddySeq.Add("3");
            invite.buddySeq.Add("4");
            ChatWorker w1 = new ChatWorker();
            // Each command runs on its own worker, one after the other, and the indexes below rely
            // on the server recording them in this order.
            Commands.Run(w1, () => w1.InvitedRoomCommand("55", invite));
            ChatWorker w2 = new ChatWorker();
            Commands.Run(w2, () => w2.RoomKickoutCommand("55", "9", "3"));
            ChatWorker w3 = new ChatWorker();
            Commands.Run(w3, () => w3.RoomLeaveCommand("55", "9"));
            ChatWorker w4 = new ChatWorker();
            // The new name holds spaces, & and Hangul to test the form encoding.
            CommandResultTO renamed = Commands.Run(w4, () => w4.SetRoomReNameCommand("55", "주간 회의 & 보고", "9", ChatType.room));
            ChatWorker w5 = new ChatWorker();
            Commands.Run(w5, () => w5.SetRoomReNameCommand("42", "길동", "9", ChatType.single));
            ChatWorker w6 = new ChatWorker();
            // This is the read receipt for message m5 in the 1:1 chat 42.
            Commands.Run(w6, () => w6.ChatConfirmCommand("42", "m5", ChatType.single, "9"));

            Assert.Equal(GOExCode.SUCCESS, renamed.code);
            Assert.Equal("POST", mServer.Requests[0].Method);
            Assert.EndsWith(UrlManager.URL_CHAT_MEMBERS + "/55", mServer.Requests[0].Path);
            Assert.Equal(new[] { "3", "4" }, Values(mServer.Requests[0].Form, "buddySeq"));

            // Kickout is a DELETE with the acting user and the target in the query.
            Assert.Equal("DELETE", mServer.Requests[1].Method);
            Assert.EndsWith(UrlManager.URL_CHAT_MEMBERS + "/55/kickout", mServer.Requests[1].Path);
            Assert.Equal("9", mServer.Requests[1].Query["userSeq"]);
            Assert.Equal("3", mServer.Requests[1].Query["targetUserSeq"]);

            // Leaving is a DELETE on the members URL itself, with only the user in the query.
            Assert.Equal("DELETE", mServer.Requests[2].Method);
            Assert.EndsWith(UrlManager.URL_CHAT_MEMBERS + "/55", mServer.Requests[2].Path);
            Assert.Equal("9", mServer.Requests[2].Query["userSeq"]);

            Assert.EndsWith(UrlManager.URL_CHAT_ROOM + "/55/" + UrlManager.URL_ROOM_RENAME_SUB, mServer.Requests[3].Path);
            Assert.Equal("주간 회의 & 보고", mServer.Requests[3].Form["chatRoomName"]);
            Assert.Equal("9", mServer.Requests[3].Form["userSeq"]);
            // a 1:1 chat is renamed and read on the buddy URL
            Assert.EndsWith(UrlManager.URL_CHAT_BUDDY + "/42/" + UrlManager.URL_ROOM_RENAME_SUB, mServer.Requests[4].Path);
            Assert.Equal("PUT", mServer.Requests[5].Method);
            // The read receipt is a PUT whose path ends in the message id and /before.
            Assert.EndsWith(UrlManager.URL_CHAT_BUDDY + "/42/m5/before", mServer.Requests[5].Path);
        }

        [Fact]
        public void LinkPreviewIsReadInThePagesDeclaredCharset()
        {
            // The first page is encoded as EUC-KR and names that charset in its Content-Type, so
            // reading it as UTF-8 would garble the Korean title.
            byte[] legacy = System.Text.Encoding.GetEncoding("euc-kr").GetBytes("<html><head><meta property=\"og:title\" content=\"주간 회의록\"></head></html>");
            byte[] plain = System.Text.Encoding.UTF8.GetBytes("<html><head><title>공지 사항</title></head></html>");
            // The path picks the page: /legacy gets the EUC-KR bytes with a charset, and any other
            // path gets the UTF-8 page with none.
            mServer.Reply = (req) => req.Path == "/legacy"
                ? new LocalServer.Response(200, "") { ContentType = "text/html; charset=euc-kr", Body = legacy }
                : new LocalServer.Response(200, "") { ContentType = "text/html", Body = plain };

            // The title comes from the og:title meta tag here, and from the title element for the
            // plain page.
            Assert.Equal("주간 회의록", Chat.UrlMeta.HtmlTool.FetchOG(mServer.Url + "/legacy").title);
            // a page that names no charset is still read as UTF-8
            Assert.Equal("공지 사항", Chat.UrlMeta.HtmlTool.FetchOG(mServer.Url + "/plain").title);
        }

        [Fact]
        public void RecentChatListAndItsSearchAreReadPageByPage()
        {
            // lastPage arrives as the string "true" and is kept as a string.
            mServer.Reply = (req) => "{\"code\":\"" + GOExCode.SUCCESS + "\",\"page\":{\"lastPage\":\"true\"},\"data\":["
                + "{\"roomType\":\"room\",\"chatSeq\":\"55\",\"userSeq\":\"9\",\"chatRoomName\":\"기획팀\",\"unReadCount\":\"3\",\"joinYn\":\"Y\",\"message\":\"hi\"},"
                + "{\"roomType\":\"single\",\"chatSeq\":\"42\",\"userSeq\":\"9\",\"chatRoomName\":\"홍길동\",\"unReadCount\":\"0\"}]}";
            ChatWorker list = new ChatWorker();
            ChatListTO recent = (ChatListTO)Commands.Run(list, () => list.GetRecentChatListCommand("30", "0")).obj;
            ChatWorker search = new ChatWorker();
            Commands.Run(search, () => search.SearchChatListCommand("30", "0", "기획"));

            Assert.Equal("true", recent.page.lastPage);
            // Items keep their served order and their room type.
            Assert.Equal(new[] { "room", "single" }, recent.data.Select(d => d.roomType));
            Assert.Equal("3", recent.data[0].unReadCount);
            Assert.EndsWith(UrlManager.URL_CHAT_LIST, mServer.Requests[0].Path);
            Assert.Equal("30", mServer.Requests[0].Query["offset"]);
            Assert.Equal("0", mServer.Requests[0].Query["page"]);
            // The list search goes to its own URL with the keyword in the query.
            Assert.EndsWith(UrlManager.URL_SEARCH_CHAT_LIST, mServer.Requests[1].Path);
            Assert.Equal("기획", mServer.Requests[1].Query["keyword"]);
        }
    }
}
