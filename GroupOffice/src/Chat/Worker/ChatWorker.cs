/*
 * Runs the chat client's server requests one command at a time. Each public ...Command method
 * stores its arguments in mParamMap, and sometimes in mChatType or mSendMessageItem, then calls
 * initCommand with a command number. excuteCommand later switches on mCommand and calls the
 * matching private method, which reads those stored values back. Most of those methods build a
 * ServerData with a form-url-encoded content type, make one synchronous GET, POST, PUT or DELETE
 * to a URL built from UrlManager, reissue the request when IsUnAuthenticate reports true, and pass
 * the response to SetResult through MakeResult. Sending a message is a chain (optional room
 * creation, then an optional attachment upload, then the message post) that updates the shared
 * mSendMessageItem and marks its SendState; uploads and downloads block on an AutoResetEvent until
 * ServerData's callback delivers the response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using GroupOffice.Chat.Model;
using GroupOffice.Chat.TransObject;
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Define;
using GroupOffice.Properties;
using GroupOffice.Util;
using System.IO;
using System.Collections.Specialized;

/// <summary>
/// Chat  관련 통신을 하는 Worker
/// </summary>
namespace GroupOffice.Chat.Worker
{
    /// <summary>
    /// Per-command state lives in inherited members (mParamMap, mCommand) and in mChatType and
    /// mSendMessageItem. A command's values must be stored before initCommand is called, and
    /// excuteCommand and the methods it reaches read them back by the same keys.
    /// </summary>
    public class ChatWorker : ServerWorkerBase
    {
        /// <summary>
        /// Command numbers passed to initCommand and matched again by the switch in excuteCommand.
        /// Every value is distinct, so a new command needs a new number and a new case in that
        /// switch.
        /// </summary>
        private const int CMD_SEND_MESSAGE_BUDDY = 1;
        private const int CMD_SEND_MESSAGE_ROOM = 2;
        private const int CMD_INVITED_ROOM = 3;
        private const int CMD_CHAT_CONFIRM = 4;
        private const int CMD_CHAT_HISTORY = 5;
        private const int CMD_FILE_DOWNLOAD = 6;
        private const int CMD_CHAT_MEMBER = 7;
        private const int CMD_ROOM_LEAVE = 8;
        private const int CMD_RECENT_CHAT_LIST = 9;
        private const int CMD_ROOM_REMOVE = 10;
        private const int CMD_ROOM_CREATE = 11;
        private const int CMD_ROOM_RENAME = 12;
        private const int CMD_SET_EACH_CHAT_ALRIM_SETTING = 13;
        private const int CMD_ROOM_KICKOUT = 14;
        private const int CMD_SEARCH_CHATLIST = 15;
        private const int CMD_SEARCH_CHAT = 16;
        private const int CMD_CHAT_HISTORY_RANGE = 17;

        /// <remarks>parameter map key</remarks>
        private const String F_CHAT_SEQ = "CHAT_SEQ";
        private const String F_CHAT_TYPE = "CHAT_TYPE";
        /// <summary>
        /// Each request-object key holds a TO built by one public method and is cast back with "as"
        /// in excuteCommand. The stored type must match the cast, or the handler receives null.
        /// </summary>
        private const String F_CHATLISTREQ_TO = "CHATLISTREQ_TO";
        private const String F_CHATHISTORYREQ_TO = "CHATHISTORYREQ_TO";
        private const String F_CHATHISTORYRANGEREQ_TO = "CHATHISTORYRANGEREQ_TO";
        private const String F_CHATHISTORYSEARCHREQ_TO = "CHATHISTORYSEARCHREQ_TO";
        private const String F_CHAT_ITEM = "CHAT_ITEM";
        private const String F_CREATEROOMREQTO = "CREATEROOMREQTO";
        private const String F_INVITEDROOMREQTO = "INVITEDROOMREQTO";
        private const String F_MESSAGEID = "MESSAGEID";
        private const String F_ATTID = "ATTID";
        private const String F_ATTNAME = "ATTNAME";
        private const String F_USERSEQ = "USERSEQ";
        private const String F_TARGETUSERSEQ = "TARGETUSERSEQ";
        private const String F_ROOM_RENAMEREQTO = "F_ROOM_RENAMEREQTO";
        /// <summary>
        /// Holds a boxed bool, which excuteCommand turns back into a bool with Convert.ToBoolean.
        /// </summary>
        private const String F_PUSH_SETTINS = "F_PUSH_SETTINS";

        /// <summary>
        /// The message currently being sent. Both send commands set it, and the create-room, upload
        /// and send chain then changes its ChatSeq, AttId, AttName, MessageId and SendState. It is
        /// passed as the result data, so the caller sees its final state.
        /// </summary>
        private SendMessageEntity mSendMessageItem = null;
        /// <summary>
        /// Chat type of the current command, set by the public methods that take a ChatType. It
        /// selects the buddy, room or pub URL in the history, send, confirm, remove and rename
        /// handlers.
        /// </summary>
        private ChatType mChatType;

        /*
         * 가져오기 ===========================================
         */
        public SendMessageEntity GetSendMessageItem()
        {
            // Returns null until one of the send commands has stored an item.
            return mSendMessageItem;
        }

        /*
         * 메세지관련 ===========================================
         */
        public void GetRecentChatListCommand(String offset, String page)
        {
            // offset and page go into the request object unchanged and are sent as form data by
            // GetRecentChatList. No keyword is set, which is the only difference from
            // SearchChatListCommand; that method reuses the same key and TO.
            ChatListReqTO content = new ChatListReqTO();
            content.offset = offset;
            content.page = page;

            mParamMap.Add(F_CHATLISTREQ_TO, content);

            initCommand(CMD_RECENT_CHAT_LIST, false);
        }
        /// <summary>
        /// chatSeq goes into the map, not into the TO, because GetChatHistoryToServer appends it to
        /// the URL path. size, userSeq and criteriaMessageId travel as form fields.
        /// </summary>
        public void GetChatHistoryCommand(String chatSeq, String size, String criteriaMessageId, String userSeq, ChatType chatType)
        {
            ChatHistoryReqTO content = new ChatHistoryReqTO();
            content.size = size;
            content.userSeq = userSeq;
            content.criteriaMessageId = criteriaMessageId;

            mParamMap.Add(F_CHAT_SEQ, chatSeq);
            mParamMap.Add(F_CHATHISTORYREQ_TO, content);
            mChatType = chatType;

            initCommand(CMD_CHAT_HISTORY, false);
        }

        /// <summary>
        /// Unlike GetChatHistoryCommand, the room seq goes into the TO, and mChatType is not set.
        /// The enums are sent by member name through ToString, and size is turned into text, so a
        /// size of 30 is sent as "30".
        /// </summary>
        public void RangeChatHistoryCommand(string roomSeq, ChatType roomType, ChatHistoryRangeArrow arrow, string criteriaMessageId, int size, string userSeq)
        {
            ChatHistoryRangeReqTO content = new ChatHistoryRangeReqTO();
            content.roomSeq = roomSeq;
            content.roomType = roomType.ToString();
            content.arrow = arrow.ToString();
            content.size = size.ToString();
            content.userSeq = userSeq;
            content.criteriaMessageId = criteriaMessageId;

            mParamMap.Add(F_CHATHISTORYRANGEREQ_TO, content);
            initCommand(CMD_CHAT_HISTORY_RANGE, false);
        }

        /// <summary>
        /// pushSetting is stored boxed and written into the query string of the PUT by
        /// SetEachChatAlrimSetting.
        /// </summary>
        public void SetEachChatAlrimSettingCommand(String chatSeq, ChatType chatType, String userSeq, Boolean pushSetting)
        {
            mParamMap.Add(F_CHAT_SEQ, chatSeq);
            mParamMap.Add(F_PUSH_SETTINS, pushSetting);
            mParamMap.Add(F_USERSEQ, userSeq);

            mChatType = chatType;

            initCommand(CMD_SET_EACH_CHAT_ALRIM_SETTING, false);
        }

        /// <remarks>buddy chat로 메세지 보냄</remarks>
        public void SendMessageBuddyCommand(ChatType chatType, String chatSeq, SendMessageEntity item)
        {
            // Buddy sends never create a room: excuteCommand goes straight to startSendMessage.
            // sendChatMessageToServer posts to the buddy URL only when mChatType is single.
            mParamMap.Add(F_CHAT_SEQ, chatSeq);
            mChatType = chatType;
            mParamMap.Add(F_CHAT_ITEM, item);

            //UI에 보여주기 위한 부분
            mSendMessageItem = item;

            initCommand(CMD_SEND_MESSAGE_BUDDY, true);
        }
        /// <remarks>room chat로 메세지 보냄</remarks>
        public void SendMessageRoomCommand(ChatType chatType, String chatSeq, SendMessageEntity item, List<ChatMemberModelItem> members)
        {
            // When members is given, a room-creation request is stored next to the message.
            // excuteCommand uses it only when chatSeq is null or empty. In that case the room is
            // created first, and its new seq replaces chatSeq before the message is sent.
            mChatType = chatType;

            if (members != null)
            {
                CreateRoomReqTO content = new CreateRoomReqTO();
                foreach (var member in members)
                {
                    // Only each member's memberSeq is copied; duplicates are not filtered here.
                    content.memberSeq.Add(member.memberSeq);
                }
                mParamMap.Add(F_CREATEROOMREQTO, content);
            }
            
            mParamMap.Add(F_CHAT_SEQ, chatSeq);
            mParamMap.Add(F_CHAT_ITEM, item);

            //UI에 보여주기 위한 부분
            mSendMessageItem = item;

            initCommand(CMD_SEND_MESSAGE_ROOM, true);
        }
        /// <remarks>메세지 확인 보낸원자를 알리기 위한 메세지(이메일 읽음 처리, ...)</remarks>
        public void ChatConfirmCommand(String chatSeq, String messageId, ChatType chatType, String userSeq)
        {
            // All three values end up in the URL path and query built by
            // ConfirmChatMessageToServer; that PUT has no body.
            mParamMap.Add(F_CHAT_SEQ, chatSeq);
            mParamMap.Add(F_MESSAGEID, messageId);
            mParamMap.Add(F_USERSEQ, userSeq);
            mChatType = chatType;

            initCommand(CMD_CHAT_CONFIRM, false);
        }
        /// <remarks>room으로 읽지 않은 메세지로 인해 초대될 멤버들</remarks>
        public void InvitedRoomCommand(String chatSeq, InvitedRoomReqTO irrto)
        {
            // The invitation TO is posted as the request body to the chat-members URL for chatSeq.
            mParamMap.Add(F_CHAT_SEQ, chatSeq);
            mParamMap.Add(F_INVITEDROOMREQTO, irrto);

            initCommand(CMD_INVITED_ROOM, false);
        }

        /// <summary>
        /// 현재 다운로드하는 파일에 대한 메시지 아이디
        /// </summary>
        public String mDownMessageId { get; set; }
        /// <summary>
        /// The full local path is stored under F_ATTNAME and reaches ServerData.DownloadFile as the
        /// target file. The message id is kept in mDownMessageId, outside the map, and is not sent
        /// to the server.
        /// </summary>
        public void DownLoadFile(String attId, String downloadFullPath, String messageId, String userSeq)
        {
            mParamMap.Add(F_ATTID, attId);
            mParamMap.Add(F_ATTNAME, downloadFullPath);
            mParamMap.Add(F_USERSEQ, userSeq);
            mDownMessageId = messageId;

            initCommand(CMD_FILE_DOWNLOAD, true);
        }

        /// <summary>
        /// The chat seq is the only parameter. GetChatMemberToServer issues a GET with no body to
        /// the members URL for that seq.
        /// </summary>
        public void GetChatMemberCommand(String chatSeq)
        {
            mParamMap.Add(F_CHAT_SEQ, chatSeq);

            initCommand(CMD_CHAT_MEMBER, false);
        }

        /// <summary>
        /// 방에서 나감
        /// </summary>
        public void RoomLeaveCommand(String chatSeq, String userSeq)
        {
            // RoomLeaveToServer sends these values as a DELETE on members/{chatSeq}, with userSeq
            // in the query.
            mParamMap.Add(F_CHAT_SEQ, chatSeq);
            mParamMap.Add(F_USERSEQ, userSeq);

            initCommand(CMD_ROOM_LEAVE, false);
        }

        /// <summary>
        /// 강제 퇴장
        /// </summary>
        public void RoomKickoutCommand(String chatSeq, String userSeq, string targetUserSeq)
        {
            // Both user seqs go into the query string of the kickout DELETE built by
            // RoomKickoutToServer.
            mParamMap.Add(F_CHAT_SEQ, chatSeq);
            mParamMap.Add(F_USERSEQ, userSeq);
            mParamMap.Add(F_TARGETUSERSEQ, targetUserSeq);

            initCommand(CMD_ROOM_KICKOUT, false);
        }

        /// <summary>
        /// 채팅 삭제
        /// </summary>
        public void ChatRemoveCommand(String chatSeq, ChatType chatType, String userSeq)
        {
            // mChatType chooses the buddy, room or pub URL in ChatRemoveToServer.
            mParamMap.Add(F_CHAT_SEQ, chatSeq);
            mParamMap.Add(F_USERSEQ, userSeq);
            mChatType = chatType;
            
            initCommand(CMD_ROOM_REMOVE, false);
        }

        /// <summary>
        /// Creates a room without a message. CreateRoomToServer recognises this case by mCommand ==
        /// CMD_ROOM_CREATE and reports the room response itself instead of going on to send.
        /// </summary>
        public void CreateRoomCommand(List<ChatMemberModelItem> members)
        {

            if (members != null)
            {
                CreateRoomReqTO content = new CreateRoomReqTO();
                foreach (var member in members)
                {
                    content.memberSeq.Add(member.memberSeq);
                }
                mParamMap.Add(F_CREATEROOMREQTO, content);
            }
            
            initCommand(CMD_ROOM_CREATE, true);
        }

        /// <summary>
        /// 방 이름 변경
        /// </summary>
        public void SetRoomReNameCommand(String chatSeq, String chatRoomName, String userSeq, ChatType chatType)
        {
            // The new name is URL-encoded here, before it is posted as form data, so
            // RoomReNameToServer sends the TO as it stands.
            mChatType = chatType;

            RoomReNameReqTO content = new RoomReNameReqTO();
            content.chatRoomName = StringUtil.UrlEncode(chatRoomName);
            content.userSeq = userSeq;

            mParamMap.Add(F_CHAT_SEQ, chatSeq);
            mParamMap.Add(F_ROOM_RENAMEREQTO, content);

            initCommand(CMD_ROOM_RENAME, false);
        }

        /// <summary>
        /// Uses the same request object and map key as GetRecentChatListCommand plus a keyword.
        /// Only the command number, and so the URL, differs.
        /// </summary>
        public void SearchChatListCommand(string offset, string page, string keyword)
        {
            ChatListReqTO content = new ChatListReqTO();
            content.offset = offset;
            content.page = page;
            content.keyword = keyword;

            mParamMap.Add(F_CHATLISTREQ_TO, content);

            initCommand(CMD_SEARCH_CHATLIST, false);
        }

        /// <summary>
        /// chatSeq is both a form field and part of the URL path /api/chat/{chatSeq}/search built
        /// in SearchChatHistoryToServer.
        /// </summary>
        public void SearchChatCommand(string offset, string page, string keyword, string roomType, string chatSeq)
        {
            ChatHistorySearchReqTO content = new ChatHistorySearchReqTO();
            content.offset = offset;
            content.page = page;
            content.keyword = keyword;
            content.roomType = roomType;
            content.chatSeq = chatSeq;

            mParamMap.Add(F_CHATHISTORYSEARCHREQ_TO, content);

            initCommand(CMD_SEARCH_CHAT, false);
        }
        

        /// <summary>
        /// Has the signature of a BackgroundWorker DoWork handler and dispatches on mCommand.
        /// Values are read back from mParamMap with the keys used by the matching public method.
        /// The ToString calls depend on those values having been stored as non-null.
        /// </summary>
        protected override void excuteCommand(object sender, DoWorkEventArgs e)
        {
            switch (mCommand)
            {
                case CMD_SEND_MESSAGE_BUDDY:
                    startSendMessage();
                    break;
                case CMD_SEND_MESSAGE_ROOM:
                    // A null or empty chat seq means the room does not exist yet.
                    // CreateRoomToServer runs first and, on success, stores the new room seq and
                    // calls startSendMessage itself.
                    if (mParamMap[F_CHAT_SEQ] == null || mParamMap[F_CHAT_SEQ].ToString().Equals(""))
                    {
                        CreateRoomToServer(mParamMap[F_CREATEROOMREQTO] as CreateRoomReqTO);
                    }
                    else
                    {
                        startSendMessage();
                    }
                    break;
                case CMD_INVITED_ROOM:
                    InvitedRoomToServer(mParamMap[F_CHAT_SEQ].ToString(), mParamMap[F_INVITEDROOMREQTO] as InvitedRoomReqTO);
                    break;
                case CMD_CHAT_HISTORY:
                    GetChatHistoryToServer(mParamMap[F_CHAT_SEQ].ToString(), mParamMap[F_CHATHISTORYREQ_TO] as ChatHistoryReqTO, mChatType);
                    break;
                case CMD_CHAT_HISTORY_RANGE:
                    GetChatHistoryRangeToServer(mParamMap[F_CHATHISTORYRANGEREQ_TO] as ChatHistoryRangeReqTO);
                    break;
                case CMD_CHAT_CONFIRM:
                    ConfirmChatMessageToServer(mParamMap[F_CHAT_SEQ].ToString(), mParamMap[F_MESSAGEID].ToString(), mChatType, mParamMap[F_USERSEQ].ToString());
                    break;
                case CMD_FILE_DOWNLOAD:
                    DownLoadFileToServer(mParamMap[F_ATTID].ToString(), mParamMap[F_ATTNAME].ToString(), mParamMap[F_USERSEQ].ToString());
                    break;
                case CMD_CHAT_MEMBER:
                    GetChatMemberToServer(mParamMap[F_CHAT_SEQ].ToString());
                    break;
                case CMD_ROOM_LEAVE:
                    RoomLeaveToServer(mParamMap[F_CHAT_SEQ].ToString(), mParamMap[F_USERSEQ].ToString());
                    break;
                case CMD_ROOM_KICKOUT:
                    RoomKickoutToServer(mParamMap[F_CHAT_SEQ].ToString(), mParamMap[F_USERSEQ].ToString(), mParamMap[F_TARGETUSERSEQ].ToString());
                    break;
                case CMD_RECENT_CHAT_LIST:
                    GetRecentChatList(mParamMap[F_CHATLISTREQ_TO] as ChatListReqTO);
                    break;
                case CMD_ROOM_REMOVE:
                    ChatRemoveToServer(mParamMap[F_CHAT_SEQ].ToString(), mChatType, mParamMap[F_USERSEQ].ToString());
                    break;
                case CMD_ROOM_CREATE:
                    CreateRoomToServer(mParamMap[F_CREATEROOMREQTO] as CreateRoomReqTO);
                    break;
                case CMD_ROOM_RENAME:
                    RoomReNameToServer(mParamMap[F_CHAT_SEQ].ToString(), mParamMap[F_ROOM_RENAMEREQTO] as RoomReNameReqTO,mChatType);
                    break;
                case CMD_SET_EACH_CHAT_ALRIM_SETTING:
                    SetEachChatAlrimSetting(mParamMap[F_CHAT_SEQ].ToString(), mChatType,mParamMap[F_USERSEQ].ToString(),System.Convert.ToBoolean(mParamMap[F_PUSH_SETTINS]));
                    break;
                case CMD_SEARCH_CHATLIST:
                    SearchChatList(mParamMap[F_CHATLISTREQ_TO] as ChatListReqTO);
                    break;
                case CMD_SEARCH_CHAT:
                    SearchChatHistoryToServer(mParamMap[F_CHATHISTORYSEARCHREQ_TO] as ChatHistorySearchReqTO);
                    break;
            }
        }
        /// <summary>
        /// Sends the search TO (offset, page, keyword, roomType, chatSeq) through GetSyncCommand.
        /// The /api/chat/{chatSeq}/search path is written out here rather than taken from
        /// UrlManager.
        /// </summary>
        private void SearchChatHistoryToServer(ChatHistorySearchReqTO chsrto)
        {
            Action action = () =>
            {
                ServerData csd = new ServerData();
                csd.SetContentType(ServerData.CONTENTTYPE_FORM_URLENCODE);
                ChatHistoryTO content = csd.GetSyncCommand<ChatHistoryTO>(UrlManager.GetServerContext() + "/api/chat/" + chsrto.chatSeq + "/search", chsrto);


                // On an authentication failure, the whole method is called again with the same
                // request. That nested call runs its own CommonExcutor and sets the result, so
                // this call returns without setting one; the same pattern repeats in the other
                // request methods below.
                if (IsUnAuthenticate(content))
                {
                    SearchChatHistoryToServer(chsrto);
                    return;
                }

                SetResult(MakeResult(content.code, content.message, content.name, content));
            };
            CommonExcutor(action, MethodInfo.GetCurrentMethod().Name);
        }
        /// <summary>
        /// roomSeq from the TO forms the path, so roomSeq "42" gives {context}/api/chat/42/range.
        /// The arrow, size and criteria message id are form fields.
        /// </summary>
        private void GetChatHistoryRangeToServer(ChatHistoryRangeReqTO chrto)
        {
            Action action = () =>
            {
                ServerData csd = new ServerData();
                csd.SetContentType(ServerData.CONTENTTYPE_FORM_URLENCODE);

                ChatHistoryTO content = csd.GetSyncCommand<ChatHistoryTO>(UrlManager.GetServerContext() + "/api/chat/" + chrto.roomSeq + "/range", chrto);

                if (IsUnAuthenticate(content))
                {
                    GetChatHistoryRangeToServer(chrto);
                    return;
                }

                SetResult(MakeResult(content.code, content.message, content.name, content));
            };
            CommonExcutor(action, MethodInfo.GetCurrentMethod().Name);
        }
        /// <summary>
        /// The URL comes from the mChatType field and mParamMap[F_CHAT_SEQ], not from the chatType
        /// and chatSeq parameters; those are only passed on when the request is retried. single
        /// maps to the buddy URL, room to the room URL, and any other type to the pub URL.
        /// </summary>
        private void GetChatHistoryToServer(String chatSeq, ChatHistoryReqTO chrto, ChatType chatType)
        {
            Action action = () =>
                {
                    ServerData csd = new ServerData();
                    csd.SetContentType(ServerData.CONTENTTYPE_FORM_URLENCODE);

                    ChatHistoryTO content;
                    if (mChatType == ChatType.single)
                    {
                        content = csd.GetSyncCommand<ChatHistoryTO>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_BUDDY + "/" + mParamMap[F_CHAT_SEQ].ToString(), chrto);
                    }
                    else if (mChatType == ChatType.room)
                    {
                        content = csd.GetSyncCommand<ChatHistoryTO>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_ROOM + "/" + mParamMap[F_CHAT_SEQ].ToString(), chrto);
                    }
                    else
                    {
                        content = csd.GetSyncCommand<ChatHistoryTO>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_PUB + "/" + mParamMap[F_CHAT_SEQ].ToString(), chrto);
                    }

                    if (IsUnAuthenticate(content))
                    {
                        GetChatHistoryToServer(chatSeq, chrto, chatType);
                        return;
                    }

                    SetResult(MakeResult(content.code, content.message, content.name, content));
                };
            CommonExcutor(action, MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Passes null as the request body, so only the URL path carries the chat seq.
        /// </summary>
        private void GetChatMemberToServer(String chatSeq)
        {
            Action action = () =>
            {
                ServerData csd = new ServerData();
                csd.SetContentType(ServerData.CONTENTTYPE_FORM_URLENCODE);

                ChatMemberTO content = csd.GetSyncCommand<ChatMemberTO>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_MEMBERS + "/" + chatSeq, null);

                if (IsUnAuthenticate(content))
                {
                    GetChatMemberToServer(chatSeq);
                    return;
                }

                SetResult(MakeResult(content.code, content.message, content.name, content));
            };
            CommonExcutor(action, MethodInfo.GetCurrentMethod().Name);
        }
        private void GetRecentChatList(ChatListReqTO clrto)
        {
            Action action = () =>
            {
                ServerData csd = new ServerData();
                csd.SetContentType(ServerData.CONTENTTYPE_FORM_URLENCODE);

                // This empty ChatListTO is replaced straight away by the GetSyncCommand response.
                ChatListTO content = new ChatListTO();
                content = csd.GetSyncCommand<ChatListTO>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_LIST, clrto);

                if (IsUnAuthenticate(content))
                {
                    GetRecentChatList(clrto);
                    return;
                }

                SetResult(MakeResult(content.code, content.message, content.name, content));
            };
            CommonExcutor(action, MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Same flow as GetRecentChatList, but sent to URL_SEARCH_CHAT_LIST with the
        /// keyword-bearing TO.
        /// </summary>
        private void SearchChatList(ChatListReqTO clrto)
        {
            Action action = () =>
            {
                ServerData csd = new ServerData();
                csd.SetContentType(ServerData.CONTENTTYPE_FORM_URLENCODE);

                ChatListTO content = csd.GetSyncCommand<ChatListTO>(UrlManager.GetServerContext() + UrlManager.URL_SEARCH_CHAT_LIST, clrto);

                if (IsUnAuthenticate(content))
                {
                    SearchChatList(clrto);
                    return;
                }

                SetResult(MakeResult(content.code, content.message, content.name, content));
            };
            CommonExcutor(action, MethodInfo.GetCurrentMethod().Name);
        }
        
        /// <summary>
        /// Shared by CMD_ROOM_CREATE and the room send path. mCommand decides whether the outcome
        /// is reported as the room response (create) or folded into mSendMessageItem (send). It
        /// does not go through CommonExcutor, so it checks cancellation and catches exceptions
        /// itself, and on the send path every failure sets SendState to Fail.
        /// </summary>
        private void CreateRoomToServer(CreateRoomReqTO crrto)
        {
            // A cancelled create reports ERR_C_WORK_CANCEL with no data. A cancelled send also
            // marks the message Cancel and returns it as the data.
            if (isWorkerCancel)
            {
                if (mCommand == CMD_ROOM_CREATE)
                {
                    SetResult(MakeResult(GOExCode.ERR_C_WORK_CANCEL, String.Empty, String.Empty, null));
                    return;
                }
                mSendMessageItem.SendState = SendMessageStatus.Cancel;
                SetResult(MakeResult(GOExCode.ERR_C_WORK_CANCEL, String.Empty, String.Empty, mSendMessageItem));
                return;
            }
            ServerData csd = new ServerData();
            csd.SetContentType(ServerData.CONTENTTYPE_FORM_URLENCODE);
            try
            {
                // POSTs the member seq list to the rooms URL; what happens next depends on
                // mCommand and the response code.
                CreateRoomTO content = csd.PostSyncCommand<CreateRoomTO>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_ROOMS, crrto);

                if (mCommand == CMD_ROOM_CREATE)
                {
                    if (IsUnAuthenticate(content))
                    {
                        CreateRoomToServer(crrto);
                        return;
                    }

                    SetResult(MakeResult(content.code, content.message, content.name, content));
                }
                else
                {
                    if (IsUnAuthenticate(content))
                    {
                        CreateRoomToServer(crrto);
                        return;
                    }

                    // On success, the new room seq replaces the empty chat seq in mParamMap and on
                    // the message, because sendChatMessageToServer builds its URL from
                    // mParamMap[F_CHAT_SEQ]. The key is removed first, so the Add does not meet
                    // the existing entry.
                    if (content.code.Equals(GOExCode.SUCCESS))
                    {
                        mParamMap.Remove(F_CHAT_SEQ);
                        mParamMap.Add(F_CHAT_SEQ, content.data.roomSeq);
                        mSendMessageItem.ChatSeq = content.data.roomSeq;
                        startSendMessage();
                    }
                    else
                    {
                        mSendMessageItem.SendState = SendMessageStatus.Fail;
                        SetResult(MakeResult(content.code, content.message, content.name, mSendMessageItem));
                    }
                }
            }
            catch (GOException ge)
            {
                // Exceptions follow the same split: the create command gets the exception object
                // as data, and the send path gets the failed message.
                if (mCommand == CMD_ROOM_CREATE)
                {
                    SetResult(MakeResult(ge.GoCode, ge.GoMessage, ge));
                }
                else
                {
                    mSendMessageItem.SendState = SendMessageStatus.Fail;
                    SetResult(MakeResult(ge.GoCode, ge.GoMessage, mSendMessageItem));
                }
            }
            catch (Exception ie)
            {
                if (mCommand == CMD_ROOM_CREATE)
                {
                    SetResult(MakeResult(GOExCode.ERR_C_WORKFLOW, Resources.MSG_ERR_WORKFLOW, ie));
                    return;
                }
                mSendMessageItem.SendState = SendMessageStatus.Fail;
                SetResult(MakeResult(GOExCode.ERR_C_WORKFLOW, Resources.MSG_ERR_WORKFLOW, mSendMessageItem));
            }
        }

        /// <summary>
        /// 메세지를 보낸다.
        /// Worker 생설자에 보낼 내용을 담은 인스턴스를 생성하여 내용을 작성하고 보내면됨.
        /// </summary>
        private void sendChatMessageToServer()
        {
            // Builds the request from mSendMessageItem alone, so for a file the upload must
            // already have filled AttId. The chat seq for the URL comes from mParamMap.
            if (isWorkerCancel)
            {
                mSendMessageItem.SendState = SendMessageStatus.Cancel;
                SetResult(MakeResult(GOExCode.ERR_C_WORK_CANCEL, String.Empty, String.Empty, mSendMessageItem));
                return;
            }

            ServerData csd = new ServerData();
            csd.SetContentType(ServerData.CONTENTTYPE_FORM_URLENCODE);

            SendMessageReqTO content = new SendMessageReqTO();
            // A file message sends an empty message and the uploaded attachment id. A text message
            // sends its URL-encoded text and an empty attId, so exactly one of the two fields
            // carries content.
            if (mSendMessageItem.MessageType == SendMessageType.File)
            {
                content.message = "";
                content.attId = mSendMessageItem.AttId;
            }
            else
            {
                content.attId = "";
                content.message = StringUtil.UrlEncode(mSendMessageItem.Message);
            }

            // Cid is sent as cmid together with this client's XMPP resource. The same Cid tags
            // upload progress in uploadChatAttachFile.
            content.cmid = mSendMessageItem.Cid;
            content.userSeq = mSendMessageItem.SendUserSeq;
            content.resource = ApplicationCommonData.data.Xmpp.Resource;

            try
            {
                SendMessageTO st;
                // Only single uses the buddy URL; every other chat type, pubsub included, posts to
                // the room URL.
                if (mChatType == ChatType.single)
                {
                    st = csd.PostSyncCommand<SendMessageTO>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_BUDDY + "/" + mParamMap[F_CHAT_SEQ].ToString(), content);
                }
                else
                {
                    st = csd.PostSyncCommand<SendMessageTO>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_ROOM + "/" + mParamMap[F_CHAT_SEQ].ToString(), content);
                }


                if (IsUnAuthenticate(st))
                {
                    sendChatMessageToServer();
                    return;
                }

                // Success stores the server's messageId on the item and sets SemiSuccess. Any
                // other code marks the item Fail and reports the server's code, message and name.
                if (st.code.Equals(GOExCode.SUCCESS))
                {
                    mSendMessageItem.MessageId = st.data.messageId;
                    mSendMessageItem.SendState = SendMessageStatus.SemiSuccess;
                    SetResult(MakeResult(st.code, st.message, mSendMessageItem));
                }
                else
                {
                    mSendMessageItem.SendState = SendMessageStatus.Fail;
                    SetResult(MakeResult(st.code, st.message, st.name, mSendMessageItem));
                }

            }
            catch (GOException ge)
            {
                Logger.writeError("sendChatMessageToServer GOException ", ge.Message);
                mSendMessageItem.SendState = SendMessageStatus.Fail;
                SetResult(MakeResult(ge.GoCode, ge.GoMessage, mSendMessageItem));
            }
            catch (Exception ie)
            {
                Logger.writeError("sendChatMessageToServer IOException ", ie.Message);
                mSendMessageItem.SendState = SendMessageStatus.Fail;
                SetResult(MakeResult(GOExCode.ERR_C_WORKFLOW, Resources.MSG_ERR_WORKFLOW, mSendMessageItem));
            }
        }

        /// <summary>
        /// Sends a PUT with no body; the seq, message id and user seq are all in the URL. For
        /// example, chatSeq 12, messageId m5 and userSeq 7 on a single chat give
        /// {context}{URL_CHAT_BUDDY}/12/m5/before?userSeq=7. The mapping differs from history:
        /// pubsub uses the pub URL, and every remaining type, room included, uses the room URL.
        /// </summary>
        private void ConfirmChatMessageToServer(String chatSeq, String messageId, ChatType chatType, String userSeq)
        {

            Action action = () =>
                 {
                     ServerData csd = new ServerData();
                     csd.SetContentType(ServerData.CONTENTTYPE_FORM_URLENCODE);

                     ReadConfirmTO content;
                     if (chatType == ChatType.single)
                     {
                         content = csd.PutSyncCommand<ReadConfirmTO>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_BUDDY + "/" + chatSeq + "/" + messageId + "/before?userSeq=" + userSeq, null);
                     }
                     else if (chatType == ChatType.pubsub)
                     {
                          content = csd.PutSyncCommand<ReadConfirmTO>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_PUB + "/" + chatSeq + "/" + messageId + "/before?userSeq=" + userSeq, null);
                     }
                     else
                     {
                         content = csd.PutSyncCommand<ReadConfirmTO>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_ROOM + "/" + chatSeq + "/" + messageId + "/before?userSeq=" + userSeq, null);
                     }

                     if (IsUnAuthenticate(content))
                     {
                         ConfirmChatMessageToServer(chatSeq, messageId, chatType, userSeq);
                         return;
                     }

                     SetResult(MakeResult(content.code, content.message, content.name, content));
                 };

            CommonExcutor(action, MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// The bool is joined into the query with C#'s default formatting, so true becomes
        /// usePush=True. single uses the buddy URL and every other type the room URL. Both outcomes
        /// report only code and message, with no data.
        /// </summary>
        private void SetEachChatAlrimSetting(String chatSeq, ChatType chatType, String userSeq, Boolean pushSetting)
        {
            Action action = () =>
            {
                ServerData csd = new ServerData();
                csd.SetContentType(ServerData.CONTENTTYPE_FORM_URLENCODE);
                EhachChatPushSettingTO content;
                if (chatType == ChatType.single)
                {
                    content = csd.PutSyncCommand<EhachChatPushSettingTO>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_BUDDY + "/" + chatSeq + "/push" + "?userSeq=" + userSeq + "&usePush=" + pushSetting, null);
                }
                else
                {
                    content = csd.PutSyncCommand<EhachChatPushSettingTO>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_ROOM + "/" + chatSeq + "/push" + "?userSeq=" + userSeq + "&usePush=" + pushSetting, null);
                }
               
                if (IsUnAuthenticate(content))
                {
                    SetEachChatAlrimSetting(chatSeq, chatType, userSeq, pushSetting);
                    return;
                }

                if (content.code.Equals(GOExCode.SUCCESS))
                {
                    SetResult(MakeResult(content.code, content.message,null));
                }
                else
                {
                    SetResult(MakeResult(content.code, content.message, null));
                }
            };

            CommonExcutor(action, MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Entry to the send chain, reached directly for an existing chat or from
        /// CreateRoomToServer after a room is made. A cancel here still returns the message, marked
        /// Cancel.
        /// </summary>
        private void startSendMessage()
        {
            if (isWorkerCancel)
            {
                mSendMessageItem.SendState = SendMessageStatus.Cancel;
                SetResult(MakeResult(GOExCode.ERR_C_WORK_CANCEL, String.Empty, String.Empty, mSendMessageItem));         
                return;
            }

            checkSendMessageAndFileUpolad();
        }

        /// <summary>
        /// Runs outside CommonExcutor: a cancel returns without setting any result, and only
        /// GOException is turned into a result here. URLs follow history's mapping (single to
        /// buddy, room to room, anything else to pub), each with userSeq in the query.
        /// </summary>
        private void ChatRemoveToServer(String chatSeq, ChatType chatType, String userSeq)
        {
            if (isWorkerCancel)
            {
                return;
            }

            ServerData csd = new ServerData();
            csd.SetContentType(ServerData.CONTENTTYPE_FORM_URLENCODE);

            try
            {
                RemoveChatHistoryTO content;
                if (chatType == ChatType.single)
                {
                    content = csd.DeleteSyncCommand<RemoveChatHistoryTO>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_BUDDY + "/" + chatSeq + "?userSeq=" + userSeq, null);
                }
                else if (chatType == ChatType.room)
                {
                    content = csd.DeleteSyncCommand<RemoveChatHistoryTO>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_ROOM + "/" + chatSeq + "?userSeq=" + userSeq, null);
                }
                else
                {
                    content = csd.DeleteSyncCommand<RemoveChatHistoryTO>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_PUB + "/" + chatSeq + "?userSeq=" + userSeq, null);
                }

                if (IsUnAuthenticate(content))
                {
                    ChatRemoveToServer(chatSeq, chatType, userSeq);
                    return;
                }

                SetResult(MakeResult(content.code, content.message, content.name, content));
            }
            catch (GOException ge)
            {
                SetResult(MakeResult(ge.GoCode, ge.GoMessage, ge));
            }
        }

        /// <summary>
        /// 방에서 나감
        /// </summary>
        private void RoomLeaveToServer(String chatSeq, String userSeq)
        {
            // A DELETE on members/{chatSeq}?userSeq=... with no body; the server response is
            // passed through as the result data.
            Action action = () =>
            {
                ServerData csd = new ServerData();
                csd.SetContentType(ServerData.CONTENTTYPE_FORM_URLENCODE);

                LeaveRoomTO content = csd.DeleteSyncCommand<LeaveRoomTO>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_MEMBERS + "/" + chatSeq + "?userSeq=" + userSeq, null);

                if (IsUnAuthenticate(content))
                {
                    RoomLeaveToServer(chatSeq, userSeq);
                    return;
                }

                SetResult(MakeResult(content.code, content.message, content.name, content));
            };
            CommonExcutor(action, MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// 강제 퇴장
        /// </summary>
        private void RoomKickoutToServer(String chatSeq, String userSeq, String targetUserSeq)
        {
            // For example, chatSeq 9, userSeq 3 and targetUserSeq 5 give
            // {context}{URL_CHAT_MEMBERS}/9/kickout?userSeq=3&targetUserSeq=5. The response is
            // read as a LeaveRoomTO, the same type as a normal leave.
            Action action = () =>
            {
                ServerData csd = new ServerData();
                csd.SetContentType(ServerData.CONTENTTYPE_FORM_URLENCODE);

                LeaveRoomTO content = csd.DeleteSyncCommand<LeaveRoomTO>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_MEMBERS + "/" + chatSeq + "/kickout?userSeq=" + userSeq + "&targetUserSeq=" + targetUserSeq, null);

                if (IsUnAuthenticate(content))
                {
                    RoomKickoutToServer(chatSeq, userSeq, targetUserSeq);
                    return;
                }

                SetResult(MakeResult(content.code, content.message, content.name, content));
            };
            CommonExcutor(action, MethodInfo.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Downloads to the path in attName and blocks this worker thread until ServerData reports
        /// completion. A cancel before the start returns with no result. A cancel during the
        /// download is passed to ServerData through CancelWorker from the progress callback.
        /// </summary>
        private void DownLoadFileToServer(String attId, String attName, String userSeq)
        {
            if (isWorkerCancel)
            {
                return;
            }
            object returnData = null;
            // Starts unsignalled; WaitOne below returns only after the completion callback has
            // stored returnData and called Set.
            AutoResetEvent waitHandle = new AutoResetEvent(false);

            ServerData csd = new ServerData();
            csd.delegateServerDataStatus += new ServerData.DelegateServer((status) =>
            {
                if (isWorkerCancel)
                {
                    csd.CancelWorker();
                }

                // Each progress report is forwarded to ReportStatus with SMType.Window as the
                // first argument and the status cast to DownUploadStatusInfo.
                ReportStatus((int)SMType.Window, status as DownUploadStatusInfo);
            });


            csd.delegateServerData += new ServerData.DelegateServer((obj) =>
            {
                returnData = obj;

                waitHandle.Set();
            });
            csd.DownloadFile<DownloadFileTO>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_FILES + "/" + attId + "?userSeq=" + userSeq, attName, new DownloadFileTO());

            waitHandle.WaitOne();


            // The GetType comparison matches GOException itself but not derived types. A matching
            // error is reported with the exception as data and is not retried.
            if (returnData.GetType() == typeof(GOException))
            {
                SetResult(MakeResult((returnData as GOException).GoCode, (returnData as GOException).GoMessage, returnData));
                return;
            }

            // An authentication failure restarts the whole download with a new ServerData and a
            // new wait handle.
            if (IsUnAuthenticate(returnData as BaseTransObject))
            {
                DownLoadFileToServer(attId, attName, userSeq);
                return;
            }


            BaseTransObject bto = returnData as BaseTransObject;
            SetResult(MakeResult(bto.code, bto.message, bto.name, returnData));
        }
        #region
        /// <summary>
        /// Posts the invitation TO to members/{chatSeq}; POST on this base adds members, while
        /// DELETE on it is used for leaving and kickout.
        /// </summary>
        private void InvitedRoomToServer(String chatSeq, InvitedRoomReqTO irrto)
        {
            Action action = () =>
               {
                   ServerData csd = new ServerData();
                   csd.SetContentType(ServerData.CONTENTTYPE_FORM_URLENCODE);

                   InvitedRoomTO content = csd.PostSyncCommand<InvitedRoomTO>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_MEMBERS + "/" + chatSeq, irrto);

                   if (IsUnAuthenticate(content))
                   {
                       InvitedRoomToServer(chatSeq, irrto);
                       return;
                   }

                   SetResult(MakeResult(content.code, content.message, content.name, content));
               };
            CommonExcutor(action, MethodInfo.GetCurrentMethod().Name);
        }
        #endregion

        #region
        /// <summary>
        /// Picks the branch from the map's F_CHAT_ITEM entry, which the send commands set to the
        /// same object as mSendMessageItem. File messages are uploaded first; anything else is
        /// posted directly.
        /// </summary>
        private void checkSendMessageAndFileUpolad()
        {
            if (isWorkerCancel)
            {
                mSendMessageItem.SendState = SendMessageStatus.Cancel;
                SetResult(MakeResult(GOExCode.ERR_C_WORK_CANCEL, String.Empty, String.Empty, mSendMessageItem));
                return;
            }

            SendMessageEntity sme = mParamMap[F_CHAT_ITEM] as SendMessageEntity;

            if (sme.MessageType == SendMessageType.File)
            {
                uploadChatAttachFile();
                return;
            }

            sendChatMessageToServer();
        }

        /// <summary>
        /// Validates the local file, uploads it and, on success, fills the attachment fields of
        /// mSendMessageItem before calling sendChatMessageToServer. Each failure sets SendState to
        /// Fail, and a cancel sets Cancel.
        /// </summary>
        private void uploadChatAttachFile()
        {
            if (isWorkerCancel)
            {
                mSendMessageItem.SendState = SendMessageStatus.Cancel;
                SetResult(MakeResult(GOExCode.ERR_C_WORK_CANCEL, String.Empty, String.Empty, mSendMessageItem));
                return;
            }

            String fileName = StringUtil.getFileNameExtractFromPath(mSendMessageItem.ClientAttPath);

            // The name is rejected before any network call if it contains any character from
            // Path.GetInvalidFileNameChars. The error text is MSG_INVALID_FILENAME formatted with
            // the file name.
            if (Path.GetInvalidFileNameChars().Any(invalidChar => fileName.Contains(invalidChar)))
            {
                mSendMessageItem.SendState = SendMessageStatus.Fail;
                String errorMessage = String.Format(Resources.MSG_INVALID_FILENAME, fileName);
                SetResult(MakeResult(GOExCode.ERR_C_INVALID_FILE_NAME, errorMessage, GOExCode.ERR_C_INVALID_FILE_NAME, mSendMessageItem));
                return;
                
            }

            // ExcludeExtension is a comma-separated policy list. Path.GetExtension returns the
            // last extension with its dot and Replace strips the dot, so report.tar.gz gives "gz",
            // and a name with no extension gives an empty string. The check runs only when the
            // policy string is not empty, and the error message lists the whole policy string.
            String excludeExtensions = ApplicationCommonData.data.functionPolicy.ExcludeExtension;
            List<string> excludeExtensionList = StringUtil.split(excludeExtensions, ',');
            string extension = Path.GetExtension(mSendMessageItem.ClientAttPath).Replace(".", "");

            if (StringUtil.isNotEmpty(excludeExtensions) && StringUtil.containsIgnoreCase(excludeExtensionList, extension))
            {
                mSendMessageItem.SendState = SendMessageStatus.Fail;
                String message = String.Format(Resources.MSG_EXCLUDE_EXTENSION, excludeExtensions);
                SetResult(MakeResult(GOExCode.ERR_C_LIMIT_FILE_EXTENSION, message, GOExCode.EXP_NAME_LIMIT_FILE_EXTENSION, mSendMessageItem));
                return;
            }

            // Same wait pattern as DownLoadFileToServer: the completion callback stores the
            // response and releases WaitOne.
            AutoResetEvent waitHandle = new AutoResetEvent(false);
            object returnData = null;
            ServerData csd = new ServerData();

            csd.delegateServerData += new ServerData.DelegateServer((obj) =>
            {
                returnData = obj;
                waitHandle.Set();

            });
            csd.delegateServerDataStatus += new ServerData.DelegateServer((status) =>
            {
                if (isWorkerCancel)
                {
                    csd.CancelWorker();
                }

                DownUploadStatusInfo dusi = status as DownUploadStatusInfo;
                // Progress is tagged with the message's Cid as messageKey before it is reported.
                dusi.messageKey = mSendMessageItem.Cid;
                ReportStatus((int)SMType.Window, dusi);
            });

            AddChildWorker(csd);

            NameValueCollection param = new NameValueCollection();
            // The sender's company id, looked up in GroupCompany by SendUserSeq, is sent as the
            // companyId form field along with the file.
            param.Add("companyId", ApplicationCommonData.data.GroupCompany.GetUserInCompanyInfo(mSendMessageItem.SendUserSeq).CompanyId);
            csd.UploadFile<UploadFileTO>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_FILES, mSendMessageItem.ClientAttPath, param, new UploadFileTO());
            waitHandle.WaitOne();

            try
            {
                if (returnData.GetType() == typeof(GOException))
                {
                    // A GOException carrying ERR_C_WORK_CANCEL marks the message Cancel; any other
                    // GOException marks it Fail.
                    if ((returnData as GOException).GoCode.Equals(GOExCode.ERR_C_WORK_CANCEL))
                    {
                        mSendMessageItem.SendState = SendMessageStatus.Cancel;
                    }
                    else
                    {
                        mSendMessageItem.SendState = SendMessageStatus.Fail;
                    }

                    SetResult(MakeResult((returnData as GOException).GoCode, (returnData as GOException).GoMessage, mSendMessageItem));
                    return;
                }

                if (IsUnAuthenticate(returnData as BaseTransObject))
                {
                    uploadChatAttachFile();
                    return;
                }


                UploadFileTO ufto = returnData as UploadFileTO;
                // On success, the attachment name is taken from the local path, and the server's
                // id and thumbnail are stored, so the following sendChatMessageToServer sends the
                // new AttId.
                if (ufto.code.Equals(GOExCode.SUCCESS))
                {
                    mSendMessageItem.AttName = StringUtil.getFileNameExtractFromPath(mSendMessageItem.ClientAttPath);
                    mSendMessageItem.AttId = ufto.data.id;
                    mSendMessageItem.ThumnailPath = ufto.data.thumbnail;
                    sendChatMessageToServer();
                }
                else
                {
                    mSendMessageItem.SendState = SendMessageStatus.Fail;
                    SetResult(MakeResult(ufto.code, ufto.message, ufto.name, mSendMessageItem));
                }
            }
            catch (Exception ie)
            {
                mSendMessageItem.SendState = SendMessageStatus.Fail;
                SetResult(MakeResult(GOExCode.ERR_C_WORKFLOW, Resources.MSG_ERR_WORKFLOW, mSendMessageItem));
            }
        }
        #endregion

        /// <summary>
        /// Posts the already URL-encoded name with userSeq to {chat
        /// URL}/{chatSeq}/{URL_ROOM_RENAME_SUB}, using the buddy URL for single and the room URL
        /// otherwise. Success and failure both report only code and message.
        /// </summary>
        private void RoomReNameToServer(String chatSeq, RoomReNameReqTO roomReNameReqTO, ChatType chatType)
        {
            if (isWorkerCancel)
            {
                SetResult(MakeResult(GOExCode.ERR_C_WORK_CANCEL, String.Empty, String.Empty, null));
                return;
            }
            ServerData csd = new ServerData();
            csd.SetContentType(ServerData.CONTENTTYPE_FORM_URLENCODE);
            try
            {
                RoomReNameTo rrnto;
                if (chatType == ChatType.single)
                {
                    rrnto = csd.PostSyncCommand<RoomReNameTo>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_BUDDY + "/" + chatSeq + "/" + UrlManager.URL_ROOM_RENAME_SUB, roomReNameReqTO);
                }
                else
                {
                    rrnto = csd.PostSyncCommand<RoomReNameTo>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_ROOM + "/" + chatSeq + "/" + UrlManager.URL_ROOM_RENAME_SUB, roomReNameReqTO);
                }
               

                if (IsUnAuthenticate(rrnto))
                {
                    RoomReNameToServer(chatSeq, roomReNameReqTO, chatType);
                    return;
                }

                if (rrnto.code.Equals(GOExCode.SUCCESS))
                {
                    SetResult(MakeResult(rrnto.code, rrnto.message, null));
                }
                else
                {
                    SetResult(MakeResult(rrnto.code, rrnto.message, null));
                }
            }
            catch (GOException ge)
            {
                SetResult(MakeResult(ge.GoCode, ge.GoMessage, ge));
            }
            catch (Exception ie)
            {
                Logger.writeError("RoomReNameToServer IOException ", ie.Message);
                SetResult(MakeResult(GOExCode.ERR_C_WORKFLOW, Resources.MSG_ERR_WORKFLOW, ie));
            }
        }
        /// <summary>
        /// Wraps the Action bodies built by the request methods. A cancel returns before the action
        /// runs, without setting any result. A GOException is reported with its own code and
        /// message, and any other exception becomes ERR_C_WORKFLOW. methodName, which each caller
        /// takes from MethodInfo.GetCurrentMethod, labels the log entry.
        /// </summary>
        private void CommonExcutor(Action action, String methodName)
        {
            try
            {
                if (isWorkerCancel)
                {
                    return;
                }

                action();
            }
            catch (GOException ge)
            {
                Logger.writeError(methodName + " GOException ", ge.Message);
                SetResult(MakeResult(ge.GoCode, ge.GoMessage, ge));
            }
            catch (Exception ie)
            {
                Logger.writeError(methodName + " Exception ", ie.Message);
                SetResult(MakeResult(GOExCode.ERR_C_WORKFLOW, Resources.MSG_ERR_WORKFLOW, ie));
            }
        }

    }

}
