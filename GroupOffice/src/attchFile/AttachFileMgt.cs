/*
 * Drives the attachment list of a chat window. It loads pages of attachment entries through
 * AttachFileWorker, prepends older pages at the top, and appends pages at the bottom with day
 * separators. It also runs attachment downloads one at a time. The list data is a
 * CompositeCollection bound as the window list's ItemsSource and shared with an
 * AttachFileStatusChanger, which receives each download status through
 * UpdateDownloadAttachFileView and applies it on its own thread. Downloads pass through
 * mQueueDown: DownloadFileEnQueue adds an entry, DownFileDeQueue takes the next one, and each
 * worker's completion handler calls DownFileDeQueue again until the queue is empty.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GroupOffice.AttachFile;
using GroupOffice.AttchFile.TransObject;
using GroupOffice.AttchFile.Model;
using GroupOffice.AttchFile.Worker;
using GroupOffice.Chat;
using GroupOffice.Chat.Model;
using GroupOffice.Common;
using GroupOffice.Config;
using GroupOffice.Define;
using GroupOffice.Util;
using GroupOffice.attchFile;

namespace GroupOffice.attchFile
{
    public class AttachFileMgt
    {
        /// <summary>
        /// Page size sent with the first request. It is also passed to convertModelFromTOForFile in
        /// both the first-load and older-page paths.
        /// </summary>
        public const int INIT_ATTACHFILE_COUNT = 40;
        /// <summary>
        /// Page size for each older page that MoreAttachFileList requests.
        /// </summary>
        public const int MORE_ATTACHFILE_COUNT = 40;

        private AttachFileWindow mAttachFileWindow;
        private System.Windows.Data.CompositeCollection _attachtFileListData = new System.Windows.Data.CompositeCollection();
        private AttachFileWorker mAttachFileWorker;
        private AttachFileWorker mDownFileWorker;
        private AttachFileStatusChanger mAttachFileStatusChanger;
        /// <summary>
        /// Holds DownFileEntity objects waiting to download. It also serves as the lock that
        /// serializes DownFileDeQueue with ClearDownloadQueue.
        /// </summary>
        private ConcurrentQueue<object> mQueueDown = new ConcurrentQueue<object>();
        /// <summary>
        /// True while a download chain is running. It is cleared only when DownFileDeQueue finds
        /// the queue empty, and DownloadFileEnQueue checks it to decide whether to start a chain.
        /// </summary>
        private bool IsDownWorkerActivated = false;
        /// <summary>
        /// Kept in a field so the one-shot scroll callback in AddTailAttachFileList can dispose its
        /// own timer.
        /// </summary>
        private Timer timer; 

        public AttachFileMgt(AttachFileWindow afw)
        {
            mAttachFileWindow = afw;
            // Binding here means later changes to the collection show in the list without
            // reassigning ItemsSource.
            mAttachFileWindow._attchFileList.ItemsSource = _attachtFileListData;
            // Creating the status changer starts its background thread.
            mAttachFileStatusChanger = new AttachFileStatusChanger(afw, _attachtFileListData);
        }

        /// <summary>
        /// Detaches the list loader's completion handlers, empties the list and stops the status
        /// thread. Queued or running downloads are not touched here.
        /// </summary>
        public void DestroyMgt()
        {
            if (mAttachFileWorker != null)
            {
                mAttachFileWorker.ClearCommandCompleteDelegate();
            }

            _attachtFileListData.Clear();
            if (mAttachFileStatusChanger != null)
            {
                mAttachFileStatusChanger.destroy();
            }
        }

        public void InitializeAttachFileList(string userSeq, ChatType chatType)
        {
            // Without a chat sequence, no request is sent and the loading overlay is never shown.
            if (mAttachFileWindow.mDataCtx.ChatSeq == null || mAttachFileWindow.mDataCtx.ChatSeq.Equals(""))
            {
                return;
            }

            mAttachFileWindow._LoadingGrid.Visibility = Visibility.Visible;
            mAttachFileWorker = new AttachFileWorker();
            mAttachFileWorker.CommandComplete += delegate (CommandResultTO obj)
            {
                mAttachFileWindow._LoadingGrid.Visibility = Visibility.Collapsed;
                CommandResultTO r = obj;
                if (r.code.Equals(GOExCode.SUCCESS))
                {

                    // A SUCCESS code can still carry a GOException as its payload, and that
                    // exception is shown instead of the list.
                    if (r.obj.GetType() == typeof(GOException))
                    {
                        GOMsgBox.Show(r.obj as GOException, mAttachFileWindow);
                        return;
                    }
                    AttachFilListTO aflto = r.obj as AttachFilListTO;
                    if (aflto.code.Equals(GOExCode.SUCCESS))
                    {
                        AddTailAttachFileList(AttachFileListModel.convertModelFromTOForFile(aflto, mAttachFileWindow.mDataCtx.mChatType, mAttachFileWindow.mDataCtx.ChatSeq, INIT_ATTACHFILE_COUNT, mAttachFileWindow.GetChatUserSeq()));
                    }
                    else
                    {
                        GOMsgBox.Show(aflto, mAttachFileWindow);
                    }
                }
                else
                {
                    GOMsgBox.Show(r, mAttachFileWindow);
                }
            };

            // An empty cursor is used for the first page. MoreAttachFileList passes the top item's
            // message id in this position instead.
            mAttachFileWorker.GetAttachFileListCommand(mAttachFileWindow.mDataCtx.ChatSeq, INIT_ATTACHFILE_COUNT.ToString(), string.Empty, userSeq, chatType);
        }

        public void MoreAttachFileList(string userSeq, ChatType chatType)
        {
            // Read before the new request so the cursor reflects the list's current top.
            string lastMessageId = getLastMessageId();
            if (mAttachFileWorker != null)
            {
                // Detaching the previous worker's completion handlers keeps an earlier reply from
                // also being applied to the list.
                mAttachFileWorker.ClearCommandCompleteDelegate();
            }

            mAttachFileWorker = new AttachFileWorker();
            mAttachFileWorker.CommandComplete += delegate (CommandResultTO obj)
            {
                CommandResultTO r = obj;
                if (r.code.Equals(GOExCode.SUCCESS))
                {
                    mAttachFileWindow._LoadingGrid.Visibility = Visibility.Collapsed;
                    AttachFilListTO aflto = r.obj as AttachFilListTO;
                    AddHeaderChatHistory(aflto);
                }
                else
                {
                    GOMsgBox.Show(r, mAttachFileWindow);
                }
                return;
            };

            mAttachFileWorker.GetAttachFileListCommand(mAttachFileWindow.mDataCtx.ChatSeq, MORE_ATTACHFILE_COUNT.ToString(), lastMessageId, userSeq, chatType);
        }

        /// <summary>
        /// Scans from index 0 and returns the message id of the first AttachFileSpeech near the top
        /// that has a non-empty id; after pages are prepended, this is the oldest entry shown. It
        /// returns an empty string when there is no speech item. If the last speech item scanned
        /// has a null id and none has a non-empty one, it returns null.
        /// </summary>
        private string getLastMessageId()
        {
            string messageId = "";
            for (int i = 0; i < _attachtFileListData.Count; i++)
            {
                if (_attachtFileListData[i].GetType() == typeof(AttachFileSpeech))
                {
                    messageId = ((AttachFileSpeech)_attachtFileListData[i]).messageId;
                }
                if (messageId != null && !messageId.Equals(""))
                {
                    break;
                }
            }

            return messageId;
        }

        private void AddHeaderChatHistory(AttachFilListTO aflto)
        {
            
            // An empty page only removes the item at index 0 and adds nothing.
            if (aflto.data == null || aflto.data.Count == 0)
            {
                _attachtFileListData.RemoveAt(0);
                return;
            }

            AttachFileListModel aflm = AttachFileListModel.convertModelFromTOForFile(aflto, mAttachFileWindow.mDataCtx.mChatType, mAttachFileWindow.mDataCtx.ChatSeq, INIT_ATTACHFILE_COUNT, mAttachFileWindow.GetChatUserSeq());

            // In both paths, the item at index 0 is removed before the new page is inserted.
            _attachtFileListData.RemoveAt(0);

            // If the new top is a day separator on the same day as the new page's last entry, it
            // is dropped so that day is not headed twice. CompareDay receives the separator's
            // createdTime and that entry's createdAt.
            if (_attachtFileListData[0].GetType() == typeof(TimeLine))
            {
                TimeLine first = _attachtFileListData[0] as TimeLine;
                if (TimeUtil.CompareDay(first.createdTime, aflto.data[aflto.data.Count - 1].createdAt))
                {
                    _attachtFileListData.RemoveAt(0);
                }
            }
            // Inserting at 0 from the last item backwards keeps the page's order. For items A, B,
            // C, inserting C, then B, then A leaves A, B, C at the top.
            for (int i = aflm.items.Count - 1; i >= 0; i--)
            {
                _attachtFileListData.Insert(0, aflm.items[i]);
            }

            mAttachFileWindow._attchFileList.Items.Refresh();
            // Scrolls by the share of all items that the new page takes, so the view stays near
            // the entries that were on screen before.
            MoveScrollPostion(aflto.data.Count);
        }

        public void MoveScrollPostion(int pos)
        {
            Border childBorder = null;
            ScrollViewer childScrollViewer = null;
            double newScrollpos = 0;

            try
            {
                childBorder = VisualTreeHelper.GetChild(mAttachFileWindow._attchFileList, 0) as Border;
                childScrollViewer = VisualTreeHelper.GetChild(childBorder, 0) as ScrollViewer;
                // The offset is ScrollableHeight times pos divided by the item count. With
                // ScrollableHeight 2000, pos 40 and 100 items, it is 800.
                newScrollpos = childScrollViewer.ScrollableHeight * (pos / (double)mAttachFileWindow._attchFileList.Items.Count);
                childScrollViewer.ScrollToVerticalOffset(newScrollpos);
            }
            catch (Exception e)
            {
                Logger.writeError("AttachFileMgt/MoveScrollPostion Exception border=" + childBorder + ", scrollViewer=" + childScrollViewer + ", offset=" + newScrollpos + ", " + e.Message);
            }
        }    

        public void AddTailAttachFileList(AttachFileListModel aflm)
        {

            // A null or empty page shows the empty-state view and adds nothing.
            if (aflm == null || aflm.items == null || aflm.items.Count <= 0)
            {
                mAttachFileWindow.EmptyView.Visibility = Visibility.Visible;
                return;
            }

            Logger.writeDebug("AttachFileMgt/AddTailAttachFileList item.count=" + aflm.items.Count);

            // The separator is added before the items so it sits between the old tail and the new
            // page.
            AddTailTimeLine(aflm);

            foreach (object mdl in aflm.items)
            {
                _attachtFileListData.Add(mdl);
            }

            ScrollViewer sv = ControlUtil.GetScrollVeiwerFromTreeView(mAttachFileWindow._attchFileList);
            // One-shot timer that fires after 100 ms on a thread-pool thread. The ScrollViewer is
            // read through Dispatcher.Invoke and scrolled through BeginInvoke because WPF objects
            // belong to the UI thread.
            timer = new System.Threading.Timer(obj =>
            {
                int i = 0;
                while (true)
                {
                    // The loop stops once the offset equals the extent height, or after four
                    // ScrollToEnd posts (i = 0 to 3), each followed by a 100 ms wait.
                    // ApplicationIdle priority makes each scroll run after pending layout and
                    // render work.
                    if (mAttachFileWindow.Dispatcher.Invoke(() => sv.VerticalOffset == sv.ExtentHeight) || i > 3)
                    {
                        break;
                    }

                    mAttachFileWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
                    {
                        sv.ScrollToEnd();
                    }));
                    Thread.Sleep(100);
                    i++;
                }

                timer.Dispose();
            }, null, 100, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Compares the day of the first incoming entry with the day of the list's current last
        /// item, and appends a TimeLine when they differ; an empty list gets nothing. A TimeLine or
        /// PreAttachFile at either end leaves that time as an empty string, except a trailing
        /// TimeLine, whose createdTime is used. The new separator is stamped with
        /// TimeUtil.GetCreateTime(), not with the entries' own dates.
        /// </summary>
        private void AddTailTimeLine(AttachFileListModel aflm)
        {
            if (_attachtFileListData.Count > 0)
            {
                string firstTime = "";
                string endTime = "";
                if (aflm.items[0].GetType() != typeof(TimeLine) && aflm.items[0].GetType() != typeof(PreAttachFile))
                {
                    firstTime = ((BubbleBase)aflm.items[0]).createdAt;
                }

                if (_attachtFileListData[_attachtFileListData.Count - 1].GetType() != typeof(TimeLine) && _attachtFileListData[_attachtFileListData.Count - 1].GetType() != typeof(PreAttachFile))
                {
                    endTime = ((BubbleBase)_attachtFileListData[_attachtFileListData.Count - 1]).createdAt;
                } 
                else if (_attachtFileListData[_attachtFileListData.Count - 1].GetType() == typeof(TimeLine))
                {
                    endTime = ((TimeLine)_attachtFileListData[_attachtFileListData.Count - 1]).createdTime;
                }

                if (!TimeUtil.CompareDay(firstTime, endTime))
                {
                    TimeLine tl = new TimeLine();
                    tl.day = TimeUtil.ConvertChatTimeLine(TimeUtil.GetCreateTime());
                    tl.createdTime = TimeUtil.GetCreateTime();

                    _attachtFileListData.Add(tl);
                }
            }
        }

        /// <summary>
        /// Shows the waiting status on the item right away, then queues the request. A download
        /// chain is started only if none is running; otherwise the entry waits for the running
        /// chain to reach it.
        /// </summary>
        public void DownloadFileEnQueue(string attId, string messageId, string attName, FileDownType type)
        {
            DownFileEntity dfe = new DownFileEntity();
            dfe.attId = attId;
            dfe.attName = attName;
            dfe.messageId = messageId;
            dfe.type = type;
            AttachFileFileEntity affe = new AttachFileFileEntity();
            if (type == FileDownType.DOWNFILE)
            {
                affe.uploadStatus = FileDownUploadStatus.Downloading;
            }
            else
            {
                affe.uploadStatus = FileDownUploadStatus.UploadFileDowning;
            }
            mAttachFileWindow.AttachFileManager.UpdateDownloadAttachFileView(messageId, affe); 

            mQueueDown.Enqueue(dfe);

            if (!IsDownWorkerActivated)
            {
                DownFileDeQueue();
            }
        }

        /// <summary>
        /// A queued entry is only flagged and given a cancel status. ToArray copies references to
        /// the same DownFileEntity objects that DownloadFile later checks, so the flag is seen when
        /// the entry is dequeued. Only when no queued entry matches is the running worker
        /// cancelled, and only if its mDownMessageId equals the id.
        /// </summary>
        public void DownFileCancel(string messageid)
        {
            object[] _copyDownloadQueue = mQueueDown.ToArray();
            bool target = false;
            for (int i = 0; i < _copyDownloadQueue.Length; i++)
            {
                DownFileEntity dfe = _copyDownloadQueue[i] as DownFileEntity;
                if (dfe.messageId.Equals(messageid))
                {
                    dfe.isCancel = true;

                    AttachFileFileEntity affe = new AttachFileFileEntity();
                    if (dfe.type == FileDownType.DOWNFILE)
                    {
                        affe.uploadStatus = FileDownUploadStatus.DownloadCancel;
                    }
                    else
                    {
                        affe.uploadStatus = FileDownUploadStatus.UploadFileDownCancel;
                    }
                    mAttachFileWindow.AttachFileManager.UpdateDownloadAttachFileView(messageid, affe);
                    target = true;
                    break;
                }
            }
            if (!target && mDownFileWorker.mDownMessageId.Equals(messageid))
            {
                mDownFileWorker.CancelWorker();
            }
        }

        private void DownFileDeQueue()
        {
            object r;
            // The lock is held for the whole of DownloadFile. The cancelled-entry path calls back
            // in here on the same thread, which the reentrant C# lock allows.
            lock (mQueueDown)
            {
                if (mQueueDown.Count > 0)
                {
                    bool ret = mQueueDown.TryDequeue(out r);
                    Logger.writeInfo("AttachFileMgt/DownFileDeQueue TryDequeue ret=" + ret + ", r=" + r);
                    if (ret)
                    {
                        DownloadFile(r as DownFileEntity, mAttachFileWindow.GetChatUserSeq());
                    }
                }
                else
                {
                    // An empty queue ends the chain, and the next DownloadFileEnQueue starts a new
                    // one.
                    IsDownWorkerActivated = false;
                }
            }
        }

        private void DownloadFile(DownFileEntity dfe, string userSeq)
        {
            // A cancelled entry gets no worker, and the chain moves straight on to the next queued
            // entry. This recurses once for each consecutive cancelled entry.
            if (dfe.isCancel)
            {
                IsDownWorkerActivated = true;
                DownFileDeQueue();
                return;
            }

            // One entity is reused for the whole download. The progress and completion handlers
            // mutate it and pass the same object to the status changer each time.
            AttachFileFileEntity affe = new AttachFileFileEntity();
            if (dfe.type == FileDownType.DOWNFILE)
            {
                affe.uploadStatus = FileDownUploadStatus.Downloading;
            }
            else
            {
                affe.uploadStatus = FileDownUploadStatus.UploadFileDowning;
            }
            mAttachFileWindow.AttachFileManager.UpdateDownloadAttachFileView(dfe.messageId, affe); 

            mDownFileWorker = new AttachFileWorker();
            mDownFileWorker.CommandStatus += delegate (object status)
            {
                // The worker's DownUploadStatusInfo sizes are stored as strings.
                affe.uploadSize = ((DownUploadStatusInfo)status).currentSize.ToString();
                affe.totalSize = ((DownUploadStatusInfo)status).totalSize.ToString();
                mAttachFileWindow.AttachFileManager.UpdateDownloadAttachFileView(dfe.messageId, affe);
            };

            mDownFileWorker.CommandComplete += delegate (CommandResultTO obj)
            {
                CommandResultTO r = obj;
                if (r.code.Equals(GOExCode.SUCCESS))
                {
                    if (dfe.type == FileDownType.DOWNFILE)
                    {
                        affe.uploadStatus = FileDownUploadStatus.DownloadComplete;
                    }
                    else
                    {
                        affe.uploadStatus = FileDownUploadStatus.UploadComplete;
                    }
                    mAttachFileWindow.AttachFileManager.UpdateDownloadAttachFileView(dfe.messageId, affe);
                }
                else
                {
                    // A cancel code from the worker maps to a cancel status; any other non-SUCCESS
                    // code maps to a failure status.
                    if (r.code.Equals(GOExCode.ERR_C_WORK_CANCEL))
                    {
                        if (dfe.type == FileDownType.DOWNFILE)
                        {
                            affe.uploadStatus = FileDownUploadStatus.DownloadCancel;
                        }
                        else
                        {
                            affe.uploadStatus = FileDownUploadStatus.UploadFileDownCancel;
                        }
                    }
                    else
                    {
                        if (dfe.type == FileDownType.DOWNFILE)
                        {
                            affe.uploadStatus = FileDownUploadStatus.DownloadFail;
                        }
                        else
                        {
                            affe.uploadStatus = FileDownUploadStatus.UploadFileDownFail;
                        }
                    }
                    mAttachFileWindow.AttachFileManager.UpdateDownloadAttachFileView(dfe.messageId, affe);
                }
                // Every outcome, whether success, cancel or failure, continues with the next
                // queued download.
                DownFileDeQueue();
            };

            // Only the file-name part of attName is kept. The target path is set before the
            // download starts, so every status sent for this entity carries it.
            affe.attFilePath = FileUtil.GetUniqueDownFileName(System.IO.Path.GetFileName(dfe.attName));
            mDownFileWorker.DownLoadFile(dfe.attId, affe.attFilePath, dfe.messageId, userSeq);

            IsDownWorkerActivated = true;
        }

        /// <summary>
        /// True while entries wait in the queue or while the current download worker reports that
        /// it is not complete.
        /// </summary>
        public bool isWorkingProcess()
        {
            if (mQueueDown.Count > 0)
            {
                return true;
            }
            else if (mDownFileWorker != null && !mDownFileWorker.IsComplete())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Entries drained here are sent no status update from this method.
        /// </summary>
        private void ClearDownloadQueue()
        {
            object r;
            lock (mQueueDown)
            {
                while (!mQueueDown.IsEmpty)
                {
                    mQueueDown.TryDequeue(out r);
                }
            }
        }

        /// <summary>
        /// 작업중인 다운로드 및 업로드를 모두 취소 한다.
        /// </summary>
        public void CancelAllWorkinProcess()
        {
            // The queue is emptied first. If the cancelled worker then reports completion, its
            // handler's DownFileDeQueue finds nothing and ends the chain.
            ClearDownloadQueue();
            if (mDownFileWorker != null && !mDownFileWorker.IsComplete())
            {
                mDownFileWorker.CancelWorker();
            }
        }

        public void UpdateDownloadAttachFileView(string messageId, AttachFileFileEntity fileEntity)
        {
            // This only queues the update; the list item changes later on the status changer's
            // thread.
            mAttachFileStatusChanger.AddDownload(messageId, fileEntity);
        }
    }
}
