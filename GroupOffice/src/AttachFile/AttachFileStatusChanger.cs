/*
 * Applies download status updates to attachment list items on a background thread. The constructor
 * starts a thread running DoStatusChange, which polls a concurrent queue filled by AddDownload.
 * For each message it copies size, status and path onto the list item with the same message id in
 * the collection it was given. When the queue is empty the thread sleeps for one second, so an
 * update can arrive up to a second after an idle spell. The loop runs until destroy clears isRun.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using GroupOffice.attchFile;
using GroupOffice.AttchFile.Model;
using GroupOffice.Util;

namespace GroupOffice.AttachFile
{
    class AttachFileStatusChanger
    {
        AttachFileWindow mAttachFileWindow;
        /// <summary>
        /// This is the same collection instance the caller binds as the list's ItemsSource. Items
        /// are changed in place, not replaced.
        /// </summary>
        System.Windows.Data.CompositeCollection _attchFileListData;
        ConcurrentQueue<AttachFileStatusMsg> mQueue = new ConcurrentQueue<AttachFileStatusMsg>();
        /// <summary>
        /// The worker thread reads this on each loop pass, and only destroy sets it to false.
        /// </summary>
        bool isRun = true;

        public AttachFileStatusChanger(AttachFileWindow win, System.Windows.Data.CompositeCollection data)
        {
            _attchFileListData = data;
            mAttachFileWindow = win;
            // The thread starts here, so the queue begins draining as soon as the object exists.
            Thread thread = new Thread(DoStatusChange);
            thread.Start();
        }

        public void AddDownload(string messageId, AttachFileFileEntity msg)
        {
            // The message keeps a reference to the entity, not a copy. The fields applied later
            // are whatever the entity holds when the message is dequeued.
            AttachFileStatusMsg afsm = new AttachFileStatusMsg(msg, MsgType.Download);
            afsm.messageId = messageId;
            mQueue.Enqueue(afsm);
        }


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
                    AttachFileStatusMsg afsm;
                    this.mQueue.TryDequeue(out afsm);
                    UpdateDownloadChatHistoryView(afsm.messageId, afsm.msg as AttachFileFileEntity);
                }
                else
                {
                    System.Threading.Thread.Sleep(1000);
                }
            }
            if (Logger.isDebug())
            {
                Logger.writeDebug("AttachFileStatusChanger/DoStatusChange Stop");
            }
        }

        private enum MsgType
        {
            Download = 0
        }

        private class AttachFileStatusMsg
        {
            public AttachFileStatusMsg(object msg, MsgType type)
            {
                this.msg = msg;
                this.type = type;
            }

            public string messageId { get; set; }
            public object msg { get; set; }
            public MsgType type { get; set; }
        }

        /// <summary>
        /// 파일 목록에서 같은 파일인 곳 찾아서 상태 수정
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="fileEntity"></param>
        private void UpdateDownloadChatHistoryView(string messageId, AttachFileFileEntity fileEntity)
        {
            // Only items whose runtime type is exactly AttachFileSpeech are matched, and the loop
            // stops at the first one with an equal messageId. If none match, the update is
            // dropped.
            for (int i = 0; i < _attchFileListData.Count; i++)
            {
                if (_attchFileListData[i].GetType() == typeof(AttachFileSpeech))
                {
                    AttachFileSpeech mdl = _attchFileListData[i] as AttachFileSpeech;
                    if (mdl.messageId != null && mdl.messageId.Equals(messageId))
                    {
                        mdl.uploadFile.uploadSize = fileEntity.uploadSize;
                        mdl.uploadFile.totalSize = fileEntity.totalSize;
                        mdl.uploadFile.uploadStatus = fileEntity.uploadStatus;
                        mdl.uploadFile.attFilePath = fileEntity.attFilePath;
                        break;
                    }
                }
            }
        }
    }
}
