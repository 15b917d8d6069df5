using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Data;
using GroupOffice.Chat.Model;
using GroupOffice.Chat.TransObject;
using GroupOffice.Chat.Worker;
using GroupOffice.Common;
using GroupOffice.Define;
using GroupOffice.Util;

namespace GroupOffice.Chat
{
    /// <summary>
    /// 대화 내역의 말풍선 상태(전송/업로드/다운로드/읽음)를 순서대로 바꾼다.
    /// </summary>
    class ChatStatusChanger
    {
        /// <summary>
        /// One background thread drains the queue and posts each change to the window's Dispatcher.
        /// Changes are therefore applied on the UI thread, in the order they were queued.
        /// </summary>
        ChatWindow mChatWindow;
        CompositeCollection _chatHistoryData;
        ConcurrentQueue<ChatStatusMsg> mQueue = new ConcurrentQueue<ChatStatusMsg>();
        bool isRun = true;

        public ChatStatusChanger(ChatWindow cw, CompositeCollection chatHistoryData)
        {
            mChatWindow = cw;
            _chatHistoryData = chatHistoryData;
            // A background thread does not keep the process alive. It runs until destroy clears
            // isRun.
            Thread thread = new Thread(DoStatusChange);
            thread.IsBackground = true;
            thread.Start();
        }

        public void AddUpload(DownUploadStatusInfo dsif)
        {
            mQueue.Enqueue(new ChatStatusMsg(dsif, MsgType.Upload));
        }

        public void AddSemiCompleteMessage(SendMessageEntity sci)
        {
            mQueue.Enqueue(new ChatStatusMsg(sci, MsgType.SemiComplete));
        }

        public void AddDownload(string messageId, ChatHistoryFileEntity fileEntity)
        {
            ChatStatusMsg csm = new ChatStatusMsg(fileEntity, MsgType.Download);
            csm.messageId = messageId;
            mQueue.Enqueue(csm);
        }

        public void AddConfirmMessage(ChatMessageTO cmto)
        {
            mQueue.Enqueue(new ChatStatusMsg(cmto, MsgType.Confirm));
        }

        public void AddSendCompleteMessage(ChatMessageTO cmto)
        {
            mQueue.Enqueue(new ChatStatusMsg(cmto, MsgType.SendComplete));
        }

        /// <summary>
        /// Only stops the polling loop. Items still queued are not processed, while work already
        /// posted to the Dispatcher still runs.
        /// </summary>
        public void destroy()
        {
            this.isRun = false;
        }

        public void DoStatusChange()
        {
            while (isRun)
            {
                if (mQueue.Count > 0)
                {
                    ChatStatusMsg csm;
                    mQueue.TryDequeue(out csm);
                    switch (csm.type)
                    {
                        case MsgType.Upload:
                            mChatWindow.Dispatcher.BeginInvoke((System.Action)(() => UpdateUpload(csm.msg as DownUploadStatusInfo)));
                            break;
                        case MsgType.SemiComplete:
                            mChatWindow.Dispatcher.BeginInvoke((System.Action)(() => UpdateSemiComplete(csm.msg as SendMessageEntity)));
                            break;
                        case MsgType.Download:
                            mChatWindow.Dispatcher.BeginInvoke((System.Action)(() => UpdateDownload(csm.messageId, csm.msg as ChatHistoryFileEntity)));
                            break;
                        case MsgType.Confirm:
                            mChatWindow.Dispatcher.BeginInvoke((System.Action)(() => UpdateConfirm(csm.msg as ChatMessageTO)));
                            break;
                        case MsgType.SendComplete:
                            mChatWindow.Dispatcher.BeginInvoke((System.Action)(() => UpdateSendComplete(csm.msg as ChatMessageTO)));
                            break;
                    }
                }
                else
                {
                    // When the queue is empty the thread polls every 100 ms, so a change can wait
                    // up to that long.
                    Thread.Sleep(100);
                }
            }
            if (Logger.isDebug())
            {
                Logger.writeDebug("ChatStatusChanger/DoStatusChange Stop");
            }
        }

        /// <summary>
        /// Matches on cid or messageId, whichever is non-null. Searching from the end finds the
        /// newest bubble first.
        /// </summary>
        private RightTextSpeech FindRightSpeech(string cid, string messageId)
        {
            for (int i = _chatHistoryData.Count - 1; i >= 0; i--)
            {
                RightTextSpeech rts = _chatHistoryData[i] as RightTextSpeech;
                if (rts != null && ((cid != null && cid.Equals(rts.cid)) || (messageId != null && messageId.Equals(rts.messageId))))
                {
                    return rts;
                }
            }
            return null;
        }

        private void UpdateUpload(DownUploadStatusInfo dsif)
        {
            RightTextSpeech rts = FindRightSpeech(dsif.messageKey, null);
            if (rts != null && rts.uploadFile != null)
            {
                rts.uploadFile.uploadSize = dsif.currentSize.ToString();
                rts.uploadFile.totalSize = dsif.totalSize.ToString();
            }
        }

        /// <summary>
        /// Copies the server messageId onto the bubble found by cid. Later SendComplete and Confirm
        /// updates locate it by messageId, so they find it only after this has run.
        /// </summary>
        private void UpdateSemiComplete(SendMessageEntity sci)
        {
            RightTextSpeech rts = FindRightSpeech(sci.Cid, null);
            if (rts == null)
            {
                return;
            }
            rts.messageId = sci.MessageId;
            if (sci.SendState == SendMessageStatus.SemiSuccess)
            {
                // The unread count starts at 1 in a single chat, otherwise at the member count
                // excluding the current user.
                rts.chatConfirm = (mChatWindow.mDataCtx.mChatType == ChatType.single) ? 1 : mChatWindow.ChatMemberManager.GetCurrentMemberCount();
            }
            if (rts.uploadFile != null)
            {
                rts.uploadFile.attId = sci.AttId;
                if (sci.SendState == SendMessageStatus.SemiSuccess || sci.SendState == SendMessageStatus.Success)
                    rts.uploadFile.uploadStatus = FileDownUploadStatus.UploadComplete;
                else if (sci.SendState == SendMessageStatus.Fail)
                    rts.uploadFile.uploadStatus = FileDownUploadStatus.UploadFail;
                else if (sci.SendState == SendMessageStatus.Cancel)
                    rts.uploadFile.uploadStatus = FileDownUploadStatus.UploadCancel;
                else
                    rts.uploadFile.uploadStatus = FileDownUploadStatus.Uploading;
            }
            rts.SendState = sci.SendState;
        }

        /// <summary>
        /// Only the first bubble with this messageId is updated.
        /// </summary>
        private void UpdateDownload(string messageId, ChatHistoryFileEntity fileEntity)
        {
            for (int i = 0; i < _chatHistoryData.Count; i++)
            {
                BubbleBase bubble = _chatHistoryData[i] as BubbleBase;
                if (bubble == null || bubble.messageId == null || !bubble.messageId.Equals(messageId))
                {
                    continue;
                }
                ChatHistoryFileEntity uploadFile = (bubble is RightTextSpeech) ? ((RightTextSpeech)bubble).uploadFile : (bubble is LeftTextSpeech) ? ((LeftTextSpeech)bubble).uploadFile : null;
                if (uploadFile != null)
                {
                    uploadFile.uploadSize = fileEntity.uploadSize;
                    uploadFile.totalSize = fileEntity.totalSize;
                    uploadFile.uploadStatus = fileEntity.uploadStatus;
                    uploadFile.attFilePath = fileEntity.attFilePath;
                }
                break;
            }
        }

        /// <summary>
        /// 읽은 사람(from)이 begin 초과 ~ end 이하 메시지를 읽음: 아직 안 읽은 것으로 되어 있으면 안읽음 수를 줄인다 (읽은 사람이 보낸 메시지는 빼고).
        /// </summary>
        private void UpdateConfirm(ChatMessageTO cmto)
        {
            // Messages are skipped when their id is not numeric. With begin 10 and end 15, ids 11
            // through 15 are affected.
            long begin, end, id;
            if (cmto.from == null || !long.TryParse(cmto.confirmedBeginMessageId, out begin) || !long.TryParse(cmto.confirmedEndMessageId, out end))
            {
                return;
            }
            string reader = cmto.from.userSeq;
            for (int i = 0; i < _chatHistoryData.Count; i++)
            {
                BubbleBase bubble = _chatHistoryData[i] as BubbleBase;
                if (bubble == null || bubble is NotyLine || !long.TryParse(bubble.messageId, out id) || id <= begin || id > end || bubble.readUsers.ContainsKey(reader)
                    || reader.Equals((bubble as RightTextSpeech)?.sendUserSeq ?? (bubble as LeftTextSpeech)?.sendUserSeq))
                {
                    continue;
                }
                // Recording the reader in readUsers means overlapping or repeated confirmations
                // decrement each bubble only once per reader.
                bubble.readUsers.Add(reader, "1");
                // The unread count never drops below zero.
                if (bubble is RightTextSpeech && ((RightTextSpeech)bubble).chatConfirm > 0)
                {
                    ((RightTextSpeech)bubble).chatConfirm--;
                }
                else if (bubble is LeftTextSpeech && ((LeftTextSpeech)bubble).chatConfirm > 0)
                {
                    ((LeftTextSpeech)bubble).chatConfirm--;
                }
            }
        }

        private void UpdateSendComplete(ChatMessageTO cmto)
        {
            RightTextSpeech rts = FindRightSpeech(null, cmto.messageId);
            if (rts != null)
            {
                rts.SendState = SendMessageStatus.Success;
            }
        }

        private enum MsgType
        {
            Upload,
            SemiComplete,
            Download,
            Confirm,
            SendComplete
        }

        private class ChatStatusMsg
        {
            public ChatStatusMsg(object msg, MsgType type)
            {
                this.msg = msg;
                this.type = type;
            }

            /// <summary>
            /// Only set for Download messages.
            /// </summary>
            public string messageId { get; set; }
            public object msg { get; set; }
            public MsgType type { get; set; }
        }
    }
}
