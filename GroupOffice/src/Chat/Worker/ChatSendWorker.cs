/*
 * Queues outgoing chat messages for one conversation and sends them one at a time on a
 * BackgroundWorker thread. Callers enqueue SendMessageEntity items, and the worker loop dequeues
 * and sends each one. While no room sequence is known, the loop first creates a room and stores
 * its sequence in mChatSeq, so later items skip that step. A file message is uploaded before the
 * message that references it is posted. Each outcome goes through ReportProgress to processReport,
 * which raises SendComplete with a CommandResultTO whose obj is the item.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using GroupOffice.Common;
using GroupOffice.Chat.TransObject;
using GroupOffice.Define;
using GroupOffice.Common.Server;
using GroupOffice.Util;
using GroupOffice.Properties;
using GroupOffice.Chat.Model;

namespace GroupOffice.Chat.Worker
{
    class ChatSendWorker : ServerWorkerBase
    {
        /// <summary>
        /// Starts with an empty handler, so raising the event with no subscribers does not throw a
        /// NullReferenceException.
        /// </summary>
        public event DelegateCommandComplete SendComplete = cr => { };

        private ChatType mChatType;
        /// <summary>
        /// Null or empty means the conversation has no server room yet. CreateRoomToServer fills it
        /// in after the first successful room creation, and every later item is sent to that
        /// sequence.
        /// </summary>
        private string mChatSeq;
        private BackgroundWorker mWorker;

        private ConcurrentQueue<SendMessageEntity> mQueue = new ConcurrentQueue<SendMessageEntity>();

        /// <summary>
        /// The worker starts inside the constructor, so the queue is polled as soon as the object
        /// exists. All handlers are wired before RunWorkerAsync.
        /// </summary>
        public ChatSendWorker(ChatType chatType, string chatSeq)
        {
            mChatSeq = chatSeq;
            mChatType = chatType;

            mWorker = new BackgroundWorker();
            mWorker.DoWork += run;
            // Needed because every ReportResult calls ReportProgress, which throws
            // InvalidOperationException when this is false.
            mWorker.WorkerReportsProgress = true;
            mWorker.ProgressChanged += processReport;
            mWorker.RunWorkerCompleted += processComplete;
            mWorker.RunWorkerAsync();
        }

        public int GetQueueCount()
        {
            return mQueue.Count;
        }

        public void SendMessageBuddyCommand(SendMessageEntity item)
        {
            mQueue.Enqueue(item);
        }

        /// <summary>
        /// When members is non-null, each member's memberSeq is collected into a CreateRoomReqTO
        /// stored on the item. CreateRoomToServer posts it if mChatSeq is still empty when the item
        /// is reached. With null members the item is queued unchanged.
        /// </summary>
        public void SendMessageRoomCommand(SendMessageEntity item, List<ChatMemberModelItem> members)
        {
            if (members != null)
            {
                CreateRoomReqTO reqCreate = new CreateRoomReqTO();
                foreach (ChatMemberModelItem member in members)
                {
                    reqCreate.memberSeq.Add(member.memberSeq);
                }
                item.ReqMemberObject = reqCreate;
            }
            mQueue.Enqueue(item);
        }

        /// <summary>
        /// Runs on the worker thread and sleeps one second per check while the queue is empty, so a
        /// new item can wait about a second. Items are handled in enqueue order, and each send
        /// finishes before the next dequeue.
        /// </summary>
        private void run(object sender, DoWorkEventArgs e)
        {
            while (!isWorkerCancel || IsComplete())
            {
                if (mQueue.Count == 0)
                {
                    Thread.Sleep(1000);
                    continue;
                }
                SendMessageEntity item;
                mQueue.TryDequeue(out item);
                startSendMessage(item);
            }
        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that called RunWorkerAsync when that thread
        /// had a synchronization context, such as a WPF UI thread. Otherwise it runs on a
        /// thread-pool thread.
        /// </summary>
        private void processReport(object sender, ProgressChangedEventArgs e)
        {
            SendComplete((CommandResultTO)e.UserState);
        }

        private void processComplete(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        protected override void excuteCommand(object sender, DoWorkEventArgs e)
        {
            //unused
        }

        /// <summary>
        /// With no room sequence the item goes through room creation, which calls back here once
        /// mChatSeq is set. Otherwise it goes straight to the file/text split.
        /// </summary>
        private void startSendMessage(SendMessageEntity item)
        {
            if (isWorkerCancel)
            {
                return;
            }
            if(mChatSeq == null || mChatSeq.Equals(""))
            {
                CreateRoomToServer(item);
            }else
            {
                checkSendMessageAndFileUpolad(item);
            }   
        }

        private void CreateRoomToServer(SendMessageEntity item)
        {
            if (isWorkerCancel)
            {
                return;
            }

            ServerData csd = new ServerData();
            csd.SetContentType(ServerData.CONTENTTYPE_FORM_URLENCODE);

            try
            {
                CreateRoomTO responseData = csd.PostSyncCommand<CreateRoomTO>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_ROOMS, (CreateRoomReqTO)item.ReqMemberObject);
                // When IsUnAuthenticate reports the response as unauthenticated, room creation is
                // attempted again by calling this method recursively with the same item.
                if (IsUnAuthenticate(responseData))
                {
                    CreateRoomToServer(item);
                    return;
                }
                if (responseData.code.Equals(GOExCode.SUCCESS))
                {
                    // Keeping the sequence on the worker as well as on the item means only the
                    // first item of a new conversation creates a room.
                    mChatSeq = responseData.data.roomSeq;
                    item.ChatSeq = responseData.data.roomSeq;

                    startSendMessage(item);
                }
                else
                {
                    item.SendState = SendMessageStatus.Fail;
                    ReportResult(responseData.code, responseData.message, responseData.name, item);
                }
            }
            catch (GOException exception)
            {
                item.SendState = SendMessageStatus.Fail;
                ReportResult(exception.GoCode, exception.GoMessage, item);
            }
            catch
            {
                item.SendState = SendMessageStatus.Fail;
                ReportResult(GOExCode.ERR_C_WORKFLOW, Resources.MSG_ERR_WORKFLOW, item);
            }
        }

        private void checkSendMessageAndFileUpolad(SendMessageEntity item)
        {
            if (isWorkerCancel)
            {
                return;
            }
            switch (item.MessageType)
            {
                case SendMessageType.File:
                    uploadChatAttachFile(item);
                    break;
                default:
                    sendChatMessageToServer(item);
                    break;
            }
        }

        /// <summary>
        /// Turns the asynchronous UploadFile into a blocking call. The result callback stores the
        /// response object and signals waitHandle, and this thread waits for that signal before
        /// reading the result, which is either a GOException or an UploadFileTO.
        /// </summary>
        private void uploadChatAttachFile(SendMessageEntity item)
        {
            if (isWorkerCancel)
            {
                return;
            }

            AutoResetEvent waitHandle = new AutoResetEvent(false);

            object _object = null;

            ServerData csd = new ServerData();
            csd.delegateServerData += delegate (object obj)
            {
                _object = obj;

                waitHandle.Set();
            };

            // Each progress status is tagged with the item's Cid and forwarded through
            // ReportStatus. A pending cancellation is also passed to the upload here through
            // CancelWorker.
            csd.delegateServerDataStatus += delegate (object status)
            {
                if (isWorkerCancel)
                {
                    csd.CancelWorker();
                }

                DownUploadStatusInfo dusi = status as DownUploadStatusInfo;
                dusi.messageKey = item.Cid;
                
                ReportStatus(0, dusi);
            };
            csd.UploadFile<UploadFileTO>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_FILES, item.ClientAttPath, new UploadFileTO());

            waitHandle.WaitOne();

            try
            {
                // Failures arrive as a GOException object rather than being thrown. A cancel code
                // marks the item Cancel, and any other code marks it Fail.
                if (_object.GetType() == typeof(GOException))
                {
                    if( ((GOException)_object).GoCode.Equals(GOExCode.ERR_C_WORK_CANCEL))
                    {
                        item.SendState = SendMessageStatus.Cancel;
                    }else
                    {
                        item.SendState = SendMessageStatus.Fail;
                    }
                    ReportResult(((GOException)_object).GoCode, ((GOException)_object).GoMessage, item);
                    return;
                }

                if (IsUnAuthenticate((BaseTransObject)_object))
                {
                    uploadChatAttachFile(item);
                    return;
                }

                // On success the attachment id and thumbnail come from the server, the name from
                // the local path, and the referencing message is then posted.
                UploadFileTO responseData = _object as UploadFileTO;
                if (responseData.code.Equals(GOExCode.SUCCESS))
                {
                    item.AttName = StringUtil.getFileNameExtractFromPath(item.ClientAttPath);
                    item.AttId = responseData.data.id;
                    item.ThumnailPath = responseData.data.thumbnail;

                    sendChatMessageToServer(item);
                }
                else
                {
                    item.SendState = SendMessageStatus.Fail;
                    ReportResult(responseData.code, responseData.message, responseData.name, item);
                }
            }
            catch
            {
                item.SendState = SendMessageStatus.Fail;
                ReportResult(GOExCode.ERR_C_WORKFLOW, Resources.MSG_ERR_WORKFLOW, item);
            }
        }

        /// <summary>
        /// For a file item, message is empty and attId holds the uploaded id. For any other type,
        /// attId is empty and the text is URL-encoded. The endpoint is the buddy URL for
        /// ChatType.single and the room URL otherwise, each followed by "/" and mChatSeq.
        /// </summary>
        private void sendChatMessageToServer(SendMessageEntity item)
        {
            if (isWorkerCancel)
            {
                return;
            }

            ServerData csd = new ServerData();
            csd.SetContentType(ServerData.CONTENTTYPE_FORM_URLENCODE);
            SendMessageReqTO reqTO = new SendMessageReqTO();

            try
            {
                if (item.MessageType == SendMessageType.File)
                {
                    reqTO.message = "";
                    reqTO.attId = item.AttId;
                }
                else
                {
                    reqTO.attId = "";
                    reqTO.message = StringUtil.UrlEncode(item.Message);
                }
                reqTO.cmid = item.Cid;
                reqTO.userSeq = item.SendUserSeq;
                reqTO.resource = ApplicationCommonData.data.Xmpp.Resource;
                SendMessageTO responseData;
                if (mChatType == ChatType.single)
                {
                    responseData = csd.PostSyncCommand<SendMessageTO>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_BUDDY + "/" + mChatSeq, reqTO);
                }
                else
                {
                    responseData = csd.PostSyncCommand<SendMessageTO>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_ROOM + "/" + mChatSeq , reqTO);
                }
                // Same recursive retry as in CreateRoomToServer.
                if (IsUnAuthenticate(responseData))
                {
                    sendChatMessageToServer(item);
                    return;
                }

                if (responseData.code.Equals(GOExCode.SUCCESS))
                {
                    item.MessageId = responseData.data.messageId;
                    // A successful post yields SemiSuccess, and the server's message id is stored
                    // on the item.
                    item.SendState = SendMessageStatus.SemiSuccess;
                    ReportResult(responseData.code, responseData.message, item);
                }
                else
                {
                    item.SendState = SendMessageStatus.Fail;
                    ReportResult(responseData.code, responseData.message, responseData.name, item);
                }
            }
            catch (GOException exception)
            {
                item.SendState = SendMessageStatus.Fail;
                ReportResult(exception.GoCode, exception.GoMessage, item);
            }
            catch
            {
                item.SendState = SendMessageStatus.Fail;
                ReportResult(GOExCode.ERR_C_WORKFLOW, Resources.MSG_ERR_WORKFLOW, item);
            }
        }

        /// <summary>
        /// Wraps the outcome in a CommandResultTO and pushes it through ReportProgress, so it
        /// reaches SendComplete via processReport. The percentage is always 0. The four-argument
        /// overload also passes the server's name field.
        /// </summary>
        private void ReportResult(String code, String message, Object _object)
        {
            CommandResultTO crt = new CommandResultTO();
            crt.code = code;
            crt.message = message;
            crt.obj = _object;

            mWorker.ReportProgress(0, crt);
        }

        private void ReportResult(String code, String message, String name, Object _object)
        {
            CommandResultTO crt = new CommandResultTO();
            crt.code = code;
            crt.message = message;
            crt.name = name;
            crt.obj = _object;

            mWorker.ReportProgress(0, crt);
        }
    }
}
