/*
 * Manages outgoing chat messages and file transfers for one chat window. Text goes through a send
 * worker that is created once and keeps its own queue. File uploads and downloads each go through
 * a concurrent queue that is served one entry at a time. Enqueue methods add an entry, show it in
 * the chat history, and start dequeuing only when the matching activated flag is off; each
 * worker's completion handler then dequeues the next entry, and an empty queue clears the flag.
 * Failed sends are stored in local sqlite and can be retried by client id, which deletes the
 * stored failure first.
 */
using GroupOffice.Chat.Worker;
using GroupOffice.Common;
using GroupOffice.Common.Sqlite;
using GroupOffice.Chat.Data;
using System;
using System.Collections.Concurrent;
using GroupOffice.Util;
using System.Collections.Generic;
using GroupOffice.Define;
using System.IO;
using GroupOffice.Chat.Model;
using GroupOffice.Config;
using System.Windows;
using System.Linq;

namespace GroupOffice.Chat
{

    /// <summary>
    /// One instance serves one ChatWindow. Chat type, ChatSeq and history updates come from that
    /// window's data context and controllers, read at call time, except where the text worker
    /// captures them when it is created.
    /// </summary>
    public class SendMessageMgt
    {
        /// <summary>
        /// True while an upload chain is running. SendFile sets it after starting a worker, and
        /// only SendFileDeQueue clears it, when it finds the queue empty. It is read and written
        /// under the lock on mQueueUpload.
        /// </summary>
        private Boolean IsUploadWorkerActivated = false;
        /// <summary>
        /// Same rule as the upload flag, for downloads, guarded by the lock on mQueueDown.
        /// </summary>
        private Boolean IsDownWorkerActivated = false;

        /// <summary>
        /// Replaced by a new ChatWorker for each file sent. It holds the upload in progress, which
        /// SendFileCancel and CancelAllWorkinProcess consult.
        /// </summary>
        private ChatWorker mUploadFileWorker = null;
        private ChatWorker mDownFileWorker = null;

        /// <summary>
        /// Holds SendMessageEntity objects typed as object. The queue instance is also the lock
        /// object for IsUploadWorkerActivated.
        /// </summary>
        private ConcurrentQueue<object> mQueueUpload = new ConcurrentQueue<object>();
        /// <summary>
        /// Holds DownFileEntity objects and is the lock object for IsDownWorkerActivated.
        /// </summary>
        private ConcurrentQueue<object> mQueueDown = new ConcurrentQueue<object>();
        /// <summary>
        /// Created on the first text send and kept afterwards. Its own queue count is part of
        /// isWorkingProcess.
        /// </summary>
        private ChatSendWorker mSendTextWorker = null;
        private ChatWindow mChatWindow;

        public SendMessageMgt(ChatWindow cw)
        {
            this.mChatWindow = cw;
        }


        //클라이언트단에서 전송중인 파일만 본다 
        public static int ValidAttachFileSize(string[] filepaths, ref string missfiles)
        {
            // Returns 1 when every file passes or the size limit is off, 0 when some fail and -1
            // when all fail. For example, three paths with one too large give 0, and an empty
            // array gives 1. Names of failing files are appended to missfiles, separated by
            // newlines.
            int ret = 1;
            int failcnt = 0;
            //dnd으로 올라오는 파일의 validation
            if (ApplicationCommonData.data.functionPolicy.chatPolicy.AttachSizeLimit == true)
            {
                string missfilename = "";
                foreach (string filepath in filepaths)
                {
                    // The single-path overload sets missfilename to the current file's name before
                    // checking, so each failure appends the name of the file that failed.
                    if (!ValidAttachFileSize(filepath, ref missfilename))
                    {
                        failcnt = failcnt + 1;
                        if (missfiles == null || missfiles.Equals(""))
                        {
                            missfiles = missfilename;
                        }
                        else
                        {
                            missfiles = missfiles + "\n" + missfilename;
                        }
                    }
                }
            }
            if (failcnt > 0)
            {
                ret = 0;
                // Count() here is the LINQ extension over the array and equals its Length.
                if (failcnt == filepaths.Count()) { ret = -1; }
            }
            return ret;
        }

        /// <summary>
        /// Overload for callers that do not need the file name back.
        /// </summary>
        public static bool ValidAttachFileSize(string filepath)
        {
            string filename = "";
            return ValidAttachFileSize(filepath, ref filename);
        }


        /// <summary>
        /// Sets filename only when the limit is on. With the limit off it returns true without
        /// touching the file, so filename keeps its input value.
        /// </summary>
        public static bool ValidAttachFileSize(string filepath, ref string filename)
        {
            if (ApplicationCommonData.data.functionPolicy.chatPolicy.AttachSizeLimit == true)
            {
                FileInfo f = new FileInfo(filepath);
                filename = f.Name;
                // The limit is counted in decimal megabytes: MaxAttachSize 10 allows up to
                // 10,000,000 bytes, so a 10,485,760-byte file is rejected. FileInfo.Length throws
                // if the file does not exist.
                if (ApplicationCommonData.data.functionPolicy.chatPolicy.MaxAttachSize * 1000 * 1000 < f.Length)
                    return false;
                else
                    return true;
            }
            else
            {
                return true;
            }


        }

        /// <summary>
        /// Builds a text entity in the Sending state. Cid is the current Unix time in milliseconds
        /// and is the client-side id that cancel, retry and history updates match on.
        /// </summary>
        private SendMessageEntity makeSendTextEntity(string msg, string userSeq)
        {
            SendMessageEntity sei = new SendMessageEntity();
            sei.Cid = TimeUtil.GetUnixtimeMilisenconds();
            sei.ChatSeq = this.mChatWindow.mDataCtx.ChatSeq;
            sei.CreatedTime = TimeUtil.GetCreateTime();
            sei.MessageType = SendMessageType.Text;
            sei.SendState = SendMessageStatus.Sending;
            sei.Message = msg;
            sei.ClientAttPath = "";
            sei.SendUserName = ApplicationCommonData.data.My.UserName;
            sei.SendUserSeq = userSeq;
            return sei;
        }

        /// <summary>
        /// File entities start in Uploading, carry the file name as Message and keep the local path
        /// in ClientAttPath for the upload worker.
        /// </summary>
        private SendMessageEntity makeSendFileEntity(string attachFilePath, string userSeq)
        {
            SendMessageEntity sei = new SendMessageEntity();
            sei.ChatSeq = this.mChatWindow.mDataCtx.ChatSeq;
            sei.Cid = TimeUtil.GetUnixtimeMilisenconds();
            sei.CreatedTime = TimeUtil.GetCreateTime();
            sei.MessageType = SendMessageType.File;
            sei.Message = StringUtil.getFileNameExtractFromPath(attachFilePath);
            sei.ClientAttPath = attachFilePath;
            sei.SendUserSeq = userSeq;
            sei.SendUserName = ApplicationCommonData.data.My.UserName;
            sei.SendState = SendMessageStatus.Uploading;
            return sei;
        }

        /// <summary>
        /// Returns a copy of the pre-selected members only while the chat has no ChatSeq yet,
        /// meaning the room does not exist on the server. Otherwise it returns null, and the room
        /// command is sent without a member list.
        /// </summary>
        private List<ChatMemberModelItem> makeChatMemberEntity()
        {
            List<ChatMemberModelItem> chatMembers = null;
            if (this.mChatWindow.ChatMemberManager.mPreChatMembers != null)
            {
                if (this.mChatWindow.mDataCtx.ChatSeq == null || this.mChatWindow.mDataCtx.ChatSeq.Equals(""))
                {
                    chatMembers = new List<ChatMemberModelItem>();
                    foreach (ChatMemberModelItem cmmi in this.mChatWindow.ChatMemberManager.mPreChatMembers.items)
                        chatMembers.Add(cmmi);
                }
            }

            return chatMembers;
        }

        /// <summary>
        /// True if anything is queued for text, upload or download, or if a file worker has not
        /// completed.
        /// </summary>
        public Boolean isWorkingProcess()
        {
            if (mQueueDown.Count > 0 || mQueueUpload.Count > 0 || (mSendTextWorker != null && mSendTextWorker.GetQueueCount() > 0))
                return true;

            if ((mUploadFileWorker != null && !mUploadFileWorker.IsComplete()) ||
                        (mDownFileWorker != null && !mDownFileWorker.IsComplete()))
                return true;

            return false;
        }

        /// <summary>
        /// Drains the queue under the same lock that guards the download flag, so no dequeue runs
        /// in between.
        /// </summary>
        private void ClearDownloadQueue()
        {
            object obj;
            lock (mQueueDown)
            {
                while (!mQueueDown.IsEmpty)
                {
                    mQueueDown.TryDequeue(out obj);
                }
            }
        }

        /// <summary>
        /// Drains the queue under the same lock that guards the upload flag.
        /// </summary>
        private void ClearUploadQueue()
        {
            object obj;
            lock (mQueueUpload)
            {
                while (!mQueueUpload.IsEmpty)
                {
                    mQueueUpload.TryDequeue(out obj);
                }
            }
        }

        /// <summary>
        /// The queues are emptied before the workers are cancelled, so a following SendFileDeQueue
        /// or DownFileDeQueue finds nothing and resets its activated flag. The text worker is
        /// cancelled whether or not it is busy.
        /// </summary>
        public void CancelAllWorkinProcess()
        {
            ClearDownloadQueue();
            ClearUploadQueue();
            if (mUploadFileWorker != null && !mUploadFileWorker.IsComplete())
            {
                mUploadFileWorker.CancelWorker();
            }
            if (mDownFileWorker != null && !mDownFileWorker.IsComplete())
            {
                mDownFileWorker.CancelWorker();
            }

            if (mSendTextWorker != null)
            {
                mSendTextWorker.CancelWorker();
            }
        }

        /// <summary>
        /// The text worker is bound to the chat type and ChatSeq that are current when it is first
        /// created.
        /// </summary>
        public void SendMessageEnQueue(string msg, string userSeq)
        {
            if (mSendTextWorker == null)
            {
                mSendTextWorker = new ChatSendWorker(this.mChatWindow.mDataCtx.mChatType, this.mChatWindow.mDataCtx.ChatSeq);
                mSendTextWorker.SendComplete += SendTextComplete;
            }
            SendMessageEntity sei = makeSendTextEntity(msg, userSeq);



            //일단 메시지를 채팅 히스토리에 append
            mChatWindow.chatHistoryController.AddTailChatHistory(ChatHistoryModel.convertModelFromTO(sei, this.mChatWindow.mDataCtx.mChatType, mChatWindow.mDataCtx.ChatSeq, mChatWindow.GetChatUserSeq()));

            // Single chats send to the buddy. Any other chat type uses the room command, which
            // includes members only for a room not yet created.
            if (this.mChatWindow.mDataCtx.mChatType == ChatType.single)
            {
                mSendTextWorker.SendMessageBuddyCommand(sei);
            }
            else
            {
                mSendTextWorker.SendMessageRoomCommand(sei, makeChatMemberEntity());
            }
        }

        /// <summary>
        /// Removes the stored failure for cid from sqlite asynchronously. The callback only logs,
        /// so the caller goes on without waiting for it.
        /// </summary>
        private void DeleteFailMessage(string cid)
        {
            ChatSqliteTask cst = new ChatSqliteTask();
            cst.delegateTaskComplete += delegate (object obj)
            {
                if (Util.Logger.isInfo())
                    Logger.writeInfo("SendMessageMgt/DeleteFailMessage ::DeleteSendFailMessage :: response ");
            };
            if (Util.Logger.isInfo())
                Logger.writeInfo("SendMessageMgt/DeleteFailMessage ::DeleteSendFailMessage :: request ");

            cst.DeleteSendFailMessage(cid, this.mChatWindow.mDataCtx.ChatSeq, this.mChatWindow.mDataCtx.mChatType);
        }



        /// <summary>
        /// Unlike a first send, the rebuilt entity keeps the old cid and updates the existing
        /// history entry instead of appending a new one.
        /// </summary>
        public void RetrySendMessageEnQueue(string cid, string msg, string userSeq)
        {
            if (mSendTextWorker == null)
            {
                mSendTextWorker = new ChatSendWorker(this.mChatWindow.mDataCtx.mChatType, this.mChatWindow.mDataCtx.ChatSeq);
                mSendTextWorker.SendComplete += SendTextComplete;
            }


            //서버에 메시지 보내기 전에 기존 실패메시지를 db와 client layout에서 강제 delete
            DeleteFailMessage(cid);

            SendMessageEntity sei = makeSendTextEntity(msg, userSeq);
            sei.Cid = cid;


            mChatWindow.chatHistoryController.UpdateSendMessage(sei);
            if (this.mChatWindow.mDataCtx.mChatType == ChatType.single)
            {
                mSendTextWorker.SendMessageBuddyCommand(sei);
            }
            else
            {
                mSendTextWorker.SendMessageRoomCommand(sei, makeChatMemberEntity());
            }
        }

        /// <summary>
        /// Example: sending C:\a\pic.jpg when pic.jpg already sits in the temp folder tries
        /// pic(1).jpg, then pic(2).jpg, until a free name is found. The folder name is the chat
        /// type and ChatSeq joined under the upload temp path.
        /// </summary>
        private string CopyTempFile(string attachFilePath)
        {
            //대화형 동일파일이 .de/.db덮어쓰면서 sqlite i/o busy error가  간헐적으로 발생 
            //임시 디렉토리에 우선복사해서 사용한다 
            //대화방 단위
            //동일파일은 숫자매김 방식으로 다른이름으로 복사한다(감사로그 위해서)
            //파일 덮어쓰기 옵션에 의해서 같은이름 같은 경로에 복사/이동한경우 행방불명 발생함
            //단위는 채팅방단위로 .
            string chatTempPath = FileUtil.GetApplicationUploadTempPath() + "\\" + this.mChatWindow.mDataCtx.mChatType + this.mChatWindow.mDataCtx.ChatSeq;
            if (!Directory.Exists(chatTempPath))
                Directory.CreateDirectory(chatTempPath);

            string tempAttachFilePath = chatTempPath + "\\" + StringUtil.getFileNameExtractFromPath(attachFilePath);


            if (File.Exists(tempAttachFilePath))
            {
                //파일명에 숫자 매김을 차례대로 
                string ext = StringUtil.getExtStringFromPath(StringUtil.getFileNameExtractFromPath(attachFilePath));
                // tmpName drops the dot and extension so the counter can go before the extension.
                string tmpName = StringUtil.getFileNameExtractFromPath(attachFilePath).Replace("." + ext, "");
                int i = 1;
                do
                {
                    tempAttachFilePath = chatTempPath + "\\" + tmpName + "(" + i + ")." + ext;
                    i++;
                }
                while (File.Exists(tempAttachFilePath));
            }
            // Overwrite is true, but the loop above has already picked a name that was free when
            // it was checked.
            File.Copy(attachFilePath, tempAttachFilePath, true);
            return tempAttachFilePath;
        }


        /// <summary>
        /// Only photos are copied to the per-chat temp folder first; other files upload from their
        /// original path. The history entry is added before queueing so it shows at once.
        /// </summary>
        public void SendFileEnQueue(string attachFilePath, string userSeq)
        {
            Logger.writeInfo("SendMessageMgt/SendFileEnQueue attachFilePath=" + attachFilePath + ", userSeq=" + userSeq);

            FileType ft = StringUtil.getFileTypeFromPath(attachFilePath);
            if (ft == FileType.photo)
            {
                attachFilePath = CopyTempFile(attachFilePath);
            }


            SendMessageEntity sei = makeSendFileEntity(attachFilePath, userSeq);
            mChatWindow.chatHistoryController.AddTailChatHistory(ChatHistoryModel.convertModelFromTO(sei, this.mChatWindow.mDataCtx.mChatType, mChatWindow.mDataCtx.ChatSeq, mChatWindow.GetChatUserSeq()));

            // Enqueue and the flag check share one lock, so a completion handler cannot clear the
            // flag between them and leave this entry unserved.
            lock (mQueueUpload)
            {
                mQueueUpload.Enqueue(sei);
                if (!IsUploadWorkerActivated)
                    SendFileDeQueue();
            }
        }


        //실패한 메시지 부분 처리
        public void RetrySendFileEnQueue(string cid, string attachFilePath, string userSeq)
        {
            // A retry reuses the original cid and the path passed in, makes no new temp copy, and
            // runs after the stored failure is deleted.
            Logger.writeInfo("SendMessageMgt/RetrySendFileEnQueue cid=" + cid + ",attachFilePath=" + attachFilePath + ", userSeq=" + userSeq);

            DeleteFailMessage(cid);

            SendMessageEntity sei = makeSendFileEntity(attachFilePath, userSeq);
            sei.Cid = cid;
            mChatWindow.chatHistoryController.UpdateSendMessage(sei);

            lock (mQueueUpload)
            {
                mQueueUpload.Enqueue(sei);
                if (!IsUploadWorkerActivated)
                {
                    SendFileDeQueue();
                }
            }
        }

        /// <summary>
        /// Save-as download: the caller's path is stored as both attName and asDownPath, and
        /// isSaveAs tells DownloadFile to use it as the target.
        /// </summary>
        public void DownloadAsFileEnQueue(string attId, string messageId, string downPath, FileDownType type)
        {
            Logger.writeInfo("SendMessageMgt/DownloadFileEnQueue attId=" + attId + ", messageId=" + messageId + ", attName=" + downPath + ", type=" + type);

            DownFileEntity dfe = new DownFileEntity();
            dfe.attId = attId;
            dfe.attName = downPath;
            dfe.messageId = messageId;
            dfe.type = type;
            dfe.asDownPath = downPath;
            dfe.isSaveAs = true;

            ChatHistoryFileEntity chfe = new ChatHistoryFileEntity();
            // DOWNFILE maps to the Downloading family of statuses and any other type to the
            // UploadFile family. The same split is used for cancel, fail and complete.
            if (type == FileDownType.DOWNFILE)
            {
                chfe.uploadStatus = FileDownUploadStatus.Downloading;
            }
            else
            {
                chfe.uploadStatus = FileDownUploadStatus.UploadFileDowning;
            }
            mChatWindow.chatHistoryController.UpdateDownloadChatHistoryView(messageId, chfe);


            lock (mQueueDown)
            {
                mQueueDown.Enqueue(dfe);
                if (!IsDownWorkerActivated)
                    DownFileDeQueue();
            }
        }

        /// <summary>
        /// Regular download: only the attachment name is kept, and DownloadFile derives a unique
        /// path in the configured download folder from it.
        /// </summary>
        public void DownloadFileEnQueue(string attId, string messageId, string attName, FileDownType type)
        {
            Logger.writeInfo("SendMessageMgt/DownloadFileEnQueue attId=" + attId + ", messageId=" + messageId + ", attName=" + attName + ", type=" + type);

            DownFileEntity dfe = new DownFileEntity();
            dfe.attId = attId;
            dfe.attName = attName;
            dfe.messageId = messageId;
            dfe.type = type;
            dfe.isSaveAs = false;

            ChatHistoryFileEntity chfe = new ChatHistoryFileEntity();
            if (type == FileDownType.DOWNFILE)
            {
                chfe.uploadStatus = FileDownUploadStatus.Downloading;
            } else
            {
                chfe.uploadStatus = FileDownUploadStatus.UploadFileDowning;
            }
            mChatWindow.chatHistoryController.UpdateDownloadChatHistoryView(messageId, chfe);


            lock (mQueueDown)
            {
                mQueueDown.Enqueue(dfe);
                if (!IsDownWorkerActivated)
                    DownFileDeQueue();
            }
        }

        /// <summary>
        /// A queued upload is only marked Cancel and left in the queue; SendFile skips it when it
        /// comes up. If it is not queued, the upload in progress is cancelled when its cid matches.
        /// </summary>
        public void SendFileCancel(string cid)
        {
            Util.Logger.writeInfo("SendMessageMgt/SendFileCancel cid=" + cid);

            Boolean isFind = false;
            SendMessageEntity smi;
            // ToArray takes a snapshot, so enqueues from other threads do not disturb the loop.
            foreach (object o in mQueueUpload.ToArray())
            {
                smi = o as SendMessageEntity;
                if (smi.Cid.Equals(cid))
                {
                    smi.SendState = SendMessageStatus.Cancel;
                    mChatWindow.chatHistoryController.UpdateSendMessage(smi);
                    isFind = true;
                    break;
                }
            }

            if (!isFind)
            {
                if (mUploadFileWorker.GetSendMessageItem().Cid.Equals(cid))
                    mUploadFileWorker.CancelWorker();
            }
        }

        /// <summary>
        /// Uses the same scheme as SendFileCancel, keyed by message id. A queued entry is flagged
        /// and shown as cancelled, while a running download with that id is cancelled through its
        /// worker.
        /// </summary>
        public void DownFileCancel(string messageid)
        {
            Util.Logger.writeInfo("SendMessageMgt/DownFileCancel messageid=" + messageid);

            Boolean isFind = false;
            DownFileEntity dfe;
            foreach (object o in mQueueDown.ToArray())
            {
                dfe = o as DownFileEntity;
                if (dfe.messageId.Equals(messageid))
                {
                    dfe.isCancel = true;
                    ChatHistoryFileEntity chfe = new ChatHistoryFileEntity();
                    if (dfe.type == FileDownType.DOWNFILE)
                    {
                        chfe.uploadStatus = FileDownUploadStatus.DownloadCancel;
                    }
                    else
                    {
                        chfe.uploadStatus = FileDownUploadStatus.UploadFileDownCancel;
                    }
                    mChatWindow.chatHistoryController.UpdateDownloadChatHistoryView(messageid, chfe);

                    isFind = true;
                    break;
                }
            }

            if (!isFind)
            {
                if (mDownFileWorker.mDownMessageId.Equals(messageid))
                    mDownFileWorker.CancelWorker();
            }
        }

        /// <summary>
        /// Takes the queue lock so the flag changes in step with the enqueue checks.
        /// </summary>
        private void SetUploadWorkerActivated(Boolean flag)
        {
            lock (mQueueUpload)
            {
                IsUploadWorkerActivated = flag;
            }
        }
        private void SetDownWorkerActivated(Boolean flag)
        {
            lock (mQueueDown)
            {
                IsDownWorkerActivated = flag;
            }
        }

        /// <summary>
        /// Takes one entry and starts it. The next call comes from that upload's completion
        /// handler, so uploads run one at a time in queue order. When the queue is empty the chain
        /// ends by clearing the flag.
        /// </summary>
        private void SendFileDeQueue()
        {
            Boolean bRetryWhile = true;
            object value;
            SendMessageEntity smi;

            lock (mQueueUpload)
            {
                if (mQueueUpload.Count > 0)
                {
                    bRetryWhile = mQueueUpload.TryDequeue(out value);
                    Logger.writeInfo("SendMessageMgt/SendFileDeQueue TryDequeue ret=" + bRetryWhile);
                    if (bRetryWhile)
                    {
                        smi = value as SendMessageEntity;
                        Logger.writeInfo("SendMessageMgt/SendFile DownloadFile Cid=" + smi.Cid + ", attId=" + smi.AttId);
                        // SendFile runs while this lock is held. C# locks are reentrant, so its
                        // SetUploadWorkerActivated call and any nested SendFileDeQueue for a
                        // cancelled entry take the same lock on this thread.
                        SendFile(smi);
                    }
                    else
                    {
                        //도저히 fail나는 경우 무한루프에 빠진다. 500ms 딜레이를 주자
                        System.Threading.Thread.Sleep(500);
                    }
                }
                else
                {
                    IsUploadWorkerActivated = false;
                }

            }

            // The retry call runs after the lock is released, so enqueuers are not held up while
            // it waits.
            if (!bRetryWhile)
            {
                Logger.writeInfo("SendMessageMgt/SendFileDeQueue Dequeue fail retry");
                SendFileDeQueue();
            }
        }


        /// <summary>
        /// Works like SendFileDeQueue, for downloads. Each DownloadFile completion handler calls
        /// back here for the next entry.
        /// </summary>
        private void DownFileDeQueue()
        {
            Boolean bRetryWhile = true;
            object value;
            DownFileEntity dfe;

            lock (mQueueDown)
            {
                if (mQueueDown.Count > 0)
                {
                    bRetryWhile = mQueueDown.TryDequeue(out value);
                    Logger.writeInfo("SendMessageMgt/DownFileDeQueue TryDequeue tryDequeueResult=" + bRetryWhile + ", object=" + value);
                    if (bRetryWhile)
                    {
                        dfe = value as DownFileEntity;
                        Logger.writeInfo("SendMessageMgt/DownFileDeQueue DownloadFile messageId=" + dfe.messageId + ", attId=" + dfe.attId);
                        // The chat user seq is read when the entry is dequeued, not when it was
                        // queued.
                        DownloadFile(dfe, mChatWindow.GetChatUserSeq());
                    }
                    else
                    {
                        //도저히 fail나는 경우 무한루프에 빠진다. 500ms 딜레이를 주자
                        System.Threading.Thread.Sleep(500);
                    }
                }
                else
                {
                    IsDownWorkerActivated = false;
                }

            }

            if (!bRetryWhile)
            {
                Logger.writeInfo("SendMessageMgt/DownFileDeQueue Dequeue fail retry");
                DownFileDeQueue();
            }
        }



        /// <summary>
        /// A cancelled entry is skipped by moving on to the next one. The flag is set first so the
        /// chain stays marked active while it moves on.
        /// </summary>
        private void SendFile(SendMessageEntity sci)
        {
            if (sci.SendState == SendMessageStatus.Cancel)
            {
                SetUploadWorkerActivated(true);
                SendFileDeQueue();
                return;
            }

            // A fresh worker is made for each file, so the handlers attached here only receive
            // this upload's events.
            mUploadFileWorker = new ChatWorker();
            mUploadFileWorker.CommandStatus += delegate (Object status)
            {
                mChatWindow.chatHistoryController.UpdateUploadMessage(status as DownUploadStatusInfo);
            };
            mUploadFileWorker.CommandComplete += delegate (CommandResultTO obj)
            {
                CommandResultTO crt = obj;
                // Success with no ChatSeq means this upload created the room. The window is
                // switched to the ChatSeq the server returned before the history is updated.
                if (crt.code.Equals(GOExCode.SUCCESS))
                {
                    SendMessageEntity successResult = crt.obj as SendMessageEntity;
                    if (mChatWindow.mDataCtx.ChatSeq == null || mChatWindow.mDataCtx.ChatSeq.Equals(""))
                    {
                        mChatWindow.UpdateCreateRoomChatWindow(successResult.ChatSeq);
                    }

                    mChatWindow.chatHistoryController.UpdateSendMessage(successResult);

                    mChatWindow.ChatMemberManager.SendMessageChatMemberAfter();
                }
                else
                {


                    // The failed entity comes back in crt.obj and is shown in its failed state. It
                    // is then saved to sqlite so it can be retried.
                    SendMessageEntity csi = crt.obj as SendMessageEntity;

                    mChatWindow.chatHistoryController.UpdateSendMessage(csi);


                    ChatSqliteTask cst = new ChatSqliteTask();
                    cst.delegateTaskComplete += delegate (object taskResult)
                    {
                        if (Util.Logger.isInfo())
                            Logger.writeInfo("SendMessageMgt/SendFile ::InsertSendFailMessage :: response ");

                        SqliteResultTO srt = taskResult as SqliteResultTO;
                        // If the local save also fails, no retry path remains. The user is told,
                        // and the entry is marked deleted in the history.
                        if (!GOExCode.SUCCESS.Equals(srt.code))
                        {
                            GOMsgBox.Show(GroupOffice.Properties.Resources.INSERT_SEND_FAIL_MSG_ERROR, mChatWindow);

                            //메시지 serverside 로비 과전역 저장도 실패하고, client side 로컬 sqlite insert도 실패하면, 클라이언트쪽에즌 영구히 메시지 삭제된다. (메시지 전송실패팟은 정상처리되었다고 인지/판단하므로)
                            mChatWindow.chatHistoryController.UpdateChatStatusToDeleted(csi.Cid);
                        }
                    };

                    if (Util.Logger.isInfo())
                        Logger.writeInfo("SendMessageMgt/SendFile ::InsertSendFailMessage :: request ");

                    cst.InsertSendFailMessage(csi, this.mChatWindow.mDataCtx.mChatType);


                    //upload fail에 대하여 별도의 필터처리 코드화  
                    //협력사내 디펜스정책 파일 패턴 확장자 차단
                    if (GOExCode.ERR_C_LIMIT_FILE_EXTENSION.Equals(crt.code) ||
                        //윈도우즈/mac 식별자 파일 전송 경우
                        GOExCode.ERR_C_INVALID_FILE_NAME.Equals(crt.code) ||
                        //다른 규칙에 의한 서버 생성 에러
                        GOExCode.ERR_S_BAD_REQUEST.Equals(crt.code) ||
                        GOExCode.EXP_NAME_EXCEEDS_COMPANY_QUOTA.Equals(crt.name))
                    {
                        GOMsgBox.Show(crt.message, mChatWindow);
                    }
                }
                // Called on success and failure alike, so a failed upload does not stall the
                // queue.
                SendFileDeQueue();
            };


            if (mChatWindow.mDataCtx.mChatType == ChatType.single)
            {
                mUploadFileWorker.SendMessageBuddyCommand(mChatWindow.mDataCtx.mChatType, mChatWindow.mDataCtx.ChatSeq, sci);
            }
            else
            {
                List<ChatMemberModelItem> chatMembers = null;
                if (mChatWindow.ChatMemberManager.mPreChatMembers != null)
                {
                    if (mChatWindow.mDataCtx.ChatSeq == null || mChatWindow.mDataCtx.ChatSeq.Equals(""))
                    {
                        chatMembers = new List<ChatMemberModelItem>();
                        foreach (ChatMemberModelItem cmmi in mChatWindow.ChatMemberManager.mPreChatMembers.items)
                            chatMembers.Add(cmmi);
                    }
                }
                mUploadFileWorker.SendMessageRoomCommand(mChatWindow.mDataCtx.mChatType, mChatWindow.mDataCtx.ChatSeq, sci, chatMembers);
            }
            // Marks the chain active, so later enqueues only add to the queue instead of starting
            // another upload.
            SetUploadWorkerActivated(true);
        }


        /// <summary>
        /// Completion handler of the text worker, attached once when the worker is created. It
        /// works like the file upload handler, except that the result of the failure save is only
        /// logged.
        /// </summary>
        private void SendTextComplete(CommandResultTO crto)
        {
            if (crto.code.Equals(GOExCode.SUCCESS))
            {
                SendMessageEntity successResult = crto.obj as SendMessageEntity;

                if (mChatWindow.mDataCtx.ChatSeq == null || mChatWindow.mDataCtx.ChatSeq.Equals(""))
                {
                    mChatWindow.UpdateCreateRoomChatWindow(successResult.ChatSeq);
                }

                mChatWindow.chatHistoryController.UpdateSendMessage(successResult);
                mChatWindow.ChatMemberManager.SendMessageChatMemberAfter();

            }
            else
            {
                SendMessageEntity sei = crto.obj as SendMessageEntity;

                mChatWindow.chatHistoryController.UpdateSendMessage(sei);

                if (Logger.isError())
                    Logger.writeError("SendMessageMgt/SendTextComplete Fail code=" + crto.code + ", message=" + crto.message + ", name=" + crto.name + ", MessageEntity=" + sei.ToLogString());



                ChatSqliteTask cst = new ChatSqliteTask();
                cst.delegateTaskComplete += delegate (object obj)
                {
                    if (Util.Logger.isInfo())
                        Logger.writeInfo("SendMessageMgt/SendTextComplete ::InsertSendFailMessage :: response ");
                };

                if (Util.Logger.isInfo())
                    Logger.writeInfo("SendMessageMgt/SendTextComplete ::InsertSendFailMessage :: request ");

                cst.InsertSendFailMessage(sei, this.mChatWindow.mDataCtx.mChatType);

            }
        }





        /// <summary>
        /// A cancelled entry is skipped and the chain moves on, as in SendFile. Otherwise one
        /// ChatHistoryFileEntity is created here and shared by the progress and completion
        /// handlers, so every view update carries the same target path.
        /// </summary>
        private void DownloadFile(DownFileEntity dfe, string userSeq)
        {
            if (dfe.isCancel)
            {
                SetDownWorkerActivated(true);
                DownFileDeQueue();
                return;
            }

            ChatHistoryFileEntity chfe = new ChatHistoryFileEntity();

            if (dfe.type == FileDownType.DOWNFILE)
            {
                chfe.uploadStatus = FileDownUploadStatus.Downloading;
            }
            else
            {
                chfe.uploadStatus = FileDownUploadStatus.UploadFileDowning;
            }
            mChatWindow.chatHistoryController.UpdateDownloadChatHistoryView(dfe.messageId, chfe);


            mDownFileWorker = new ChatWorker();
            mDownFileWorker.CommandStatus += delegate (Object status)
            {
                // Progress sizes are stored as strings on the shared entity before each view
                // refresh.
                chfe.uploadSize = ((DownUploadStatusInfo)status).currentSize.ToString();
                chfe.totalSize = ((DownUploadStatusInfo)status).totalSize.ToString();
                mChatWindow.chatHistoryController.UpdateDownloadChatHistoryView(dfe.messageId, chfe);
            };
            mDownFileWorker.CommandComplete += delegate (CommandResultTO obj)
            {
                CommandResultTO crt = obj;
                if (crt.code.Equals(GOExCode.SUCCESS))
                {
                    if (dfe.type == FileDownType.DOWNFILE)
                    {
                        chfe.uploadStatus = FileDownUploadStatus.DownloadComplete;
                    }
                    else
                    {
                        chfe.uploadStatus = FileDownUploadStatus.UploadComplete;
                    }
                    mChatWindow.chatHistoryController.UpdateDownloadChatHistoryView(dfe.messageId, chfe);
                }
                else
                {
                    // ERR_C_WORK_CANCEL separates a cancel from other failures, giving the cancel
                    // status instead of the fail status.
                    if (crt.code.Equals(GOExCode.ERR_C_WORK_CANCEL))
                    {
                        if (dfe.type == FileDownType.DOWNFILE)
                        {
                            chfe.uploadStatus = FileDownUploadStatus.DownloadCancel;
                        }
                        else
                        {
                            chfe.uploadStatus = FileDownUploadStatus.UploadFileDownCancel;
                        }
                    }
                    else
                    {
                        if (dfe.type == FileDownType.DOWNFILE)
                        {
                            chfe.uploadStatus = FileDownUploadStatus.DownloadFail;
                        }
                        else
                        {
                            chfe.uploadStatus = FileDownUploadStatus.UploadFileDownFail;
                        }
                    }
                    mChatWindow.chatHistoryController.UpdateDownloadChatHistoryView(dfe.messageId, chfe);
                }


                DownFileDeQueue();
            };
            // The target path is set after the handlers are attached but before the download
            // starts, so they read the final path.
            if (dfe.isSaveAs)
            {
                chfe.attFilePath = dfe.asDownPath;
            }
            else
            {
                // Makes sure the download folder exists, then asks FileUtil for a unique name
                // built from the file-name part of attName.
                FileUtil.CreatePath(ApplicationConfigData.GetConfig().GetDownloadPath());
                chfe.attFilePath = ApplicationConfigData.GetConfig().GetDownloadPath() + "\\" + FileUtil.GetUniqueDownFileName(Path.GetFileName(dfe.attName));
            }

            mDownFileWorker.DownLoadFile(dfe.attId, chfe.attFilePath, dfe.messageId, userSeq);
            // As with uploads, the flag is set after the download has been started.
            SetDownWorkerActivated(true);
        }


    }


    /// <summary>
    /// Queue entry for one download. DownFileCancel sets isCancel while the entry waits in
    /// mQueueDown.
    /// </summary>
    class DownFileEntity
    {
        public Boolean isCancel { get; set; }
        public Boolean isSaveAs { get; set; }
        public string attId { get; set; }
        public string messageId { get; set; }
        public string attName { get; set; }
        public string asDownPath { get; set; }
        public FileDownType type { get; set; }
    }




}
