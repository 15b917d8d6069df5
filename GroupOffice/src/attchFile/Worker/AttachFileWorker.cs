/*
 * Runs attachment-list requests and downloads for a chat room using the ServerWorkerBase command
 * pattern. Each public method puts its arguments into mParamMap under the F_ keys and calls
 * initCommand with a command number. excuteCommand later reads them back according to that number.
 * List and download outcomes are reported with SetResult, and download progress goes out through
 * ReportStatus. When IsUnAuthenticate flags a response, the server call repeats itself.
 */
using GroupOffice.AttchFile.Model;
using GroupOffice.AttchFile.TransObject;
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Define;
using GroupOffice.Properties;
using GroupOffice.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;

/// <summary>
/// 채팅방 첨부 파일/이미지 목록과 다운로드를 하는 Worker
/// </summary>
namespace GroupOffice.AttchFile.Worker
{
    public class AttachFileWorker : ServerWorkerBase
    {
        private const int CMD_ATTACH_FILE_LIST = 1;
        private const int CMD_ATTACH_IMAGE_LIST = 2;
        private const int CMD_FILE_DOWNLOAD = 3;
        private const int CMD_MULTI_FILE_DOWNLOAD = 4;

        /// <remarks>parameter map key</remarks>
        private const string F_CHAT_SEQ = "CHAT_SEQ";
        private const string F_ATTACHFILELISTREQ_TO = "ATTACHFILELISTREQ_TO";
        private const string F_ATTID = "ATTID";
        private const string F_ATTPATH = "ATTPATH";
        private const string F_USERSEQ = "USERSEQ";
        private const string F_FILE_LIST = "FILE_LIST";
        private const string F_FOLDER = "FOLDER";

        /// <remarks>다운로드 중인 파일의 messageId (취소 대상 확인용)</remarks>
        public string mDownMessageId = "";

        public void GetAttachFileListCommand(string chatSeq, string size, string criteriaMessageId, string userSeq, ChatType chatType)
        {
            mParamMap.Add(F_CHAT_SEQ, chatSeq);
            mParamMap.Add(F_ATTACHFILELISTREQ_TO, MakeListReqTO(size, criteriaMessageId, userSeq, chatType));
            initCommand(CMD_ATTACH_FILE_LIST, false);
        }

        public void GetAttachImageListCommand(string chatSeq, string size, string criteriaMessageId, string userSeq, ChatType chatType)
        {
            mParamMap.Add(F_CHAT_SEQ, chatSeq);
            mParamMap.Add(F_ATTACHFILELISTREQ_TO, MakeListReqTO(size, criteriaMessageId, userSeq, chatType));
            initCommand(CMD_ATTACH_IMAGE_LIST, false);
        }

        /// <remarks>다운로드 폴더(ApplicationConfigData.GetDownloadPath)에 attName 의 파일 이름으로 받는다</remarks>
        public void DownLoadFile(string attId, string attName, string messageId, string userSeq)
        {
            mDownMessageId = messageId;
            mParamMap.Add(F_ATTID, attId);
            // Path.GetFileName keeps only the last part of attName, so a name like
            // "a/b/report.pdf" is saved as report.pdf directly in the download folder.
            mParamMap.Add(F_ATTPATH, Path.Combine(ApplicationConfigData.GetConfig().GetDownloadPath(), Path.GetFileName(attName)));
            mParamMap.Add(F_USERSEQ, userSeq);
            initCommand(CMD_FILE_DOWNLOAD, true);
        }

        /// <remarks>선택한 이미지들을 folder 에 받는다</remarks>
        public void MultiDownLoadFile(List<AttachFileSpeech> list, string userSeq, string folder)
        {
            mParamMap.Add(F_FILE_LIST, list);
            mParamMap.Add(F_USERSEQ, userSeq);
            mParamMap.Add(F_FOLDER, folder);
            initCommand(CMD_MULTI_FILE_DOWNLOAD, false);
        }

        private AttachFileListReqTO MakeListReqTO(string size, string criteriaMessageId, string userSeq, ChatType chatType)
        {
            AttachFileListReqTO content = new AttachFileListReqTO();
            // roomType is sent as the enum member's name, produced by ToString.
            content.roomType = chatType.ToString();
            content.size = size;
            content.criteriaMessageId = criteriaMessageId;
            content.userSeq = userSeq;
            return content;
        }

        protected override void excuteCommand(object sender, DoWorkEventArgs e)
        {
            switch (mCommand)
            {
                case CMD_ATTACH_FILE_LIST:
                    // The file and image list commands differ only in the suffix, "/files" or
                    // "/images", appended to /api/chat/{chatSeq}.
                    GetAttachListToServer(mParamMap[F_CHAT_SEQ].ToString(), "/files", mParamMap[F_ATTACHFILELISTREQ_TO] as AttachFileListReqTO);
                    break;
                case CMD_ATTACH_IMAGE_LIST:
                    GetAttachListToServer(mParamMap[F_CHAT_SEQ].ToString(), "/images", mParamMap[F_ATTACHFILELISTREQ_TO] as AttachFileListReqTO);
                    break;
                case CMD_FILE_DOWNLOAD:
                    // A GOException comes back as the returned object rather than being thrown, so
                    // SetDownloadResult sorts the outcome by its type.
                    object ret = DownLoadFileToServer(mParamMap[F_ATTID].ToString(), mParamMap[F_ATTPATH].ToString(), mParamMap[F_USERSEQ].ToString());
                    SetDownloadResult(ret);
                    break;
                case CMD_MULTI_FILE_DOWNLOAD:
                    MultiDownLoadFileToServer(mParamMap[F_FILE_LIST] as List<AttachFileSpeech>, mParamMap[F_USERSEQ].ToString(), mParamMap[F_FOLDER].ToString());
                    break;
            }
        }

        private void GetAttachListToServer(string chatSeq, string sub, AttachFileListReqTO afrto)
        {
            try
            {
                ServerData csd = new ServerData();
                csd.SetContentType(ServerData.CONTENTTYPE_FORM_URLENCODE);
                AttachFilListTO content = csd.GetSyncCommand<AttachFilListTO>(UrlManager.GetServerContext() + "/api/chat/" + chatSeq + sub, afrto);

                // A rejected session re-sends the same request by recursion. This method sets no
                // retry limit, so it repeats for as long as IsUnAuthenticate reports true.
                if (IsUnAuthenticate(content))
                {
                    GetAttachListToServer(chatSeq, sub, afrto);
                    // This return stops the call from also reporting the rejected response after
                    // the retry has set its own result.
                    return;
                }

                SetResult(MakeResult(content.code, content.message, content.name, content));
            }
            catch (GOException ge)
            {
                Logger.writeError("AttachFileWorker/GetAttachListToServer GOException ", ge.Message);
                SetResult(MakeResult(ge.GoCode, ge.GoMessage, ge));
            }
            catch (Exception ie)
            {
                Logger.writeError("AttachFileWorker/GetAttachListToServer Exception ", ie.Message);
                // Any failure other than GOException is reported with the generic workflow code
                // and message.
                SetResult(MakeResult(GOExCode.ERR_C_WORKFLOW, Resources.MSG_ERR_WORKFLOW, ie));
            }
        }

        /// <returns>GOException 또는 DownloadFileTO</returns>
        private object DownLoadFileToServer(string attId, string downPath, string userSeq)
        {
            object returnData = null;
            // ServerData downloads asynchronously. The AutoResetEvent blocks this worker thread
            // until delegateServerData delivers the outcome, which makes the download a
            // synchronous call.
            AutoResetEvent waitHandle = new AutoResetEvent(false);

            ServerData csd = new ServerData();
            csd.delegateServerDataStatus += new ServerData.DelegateServer((status) =>
            {
                // Each progress callback is passed to ReportStatus with 0 as its first argument.
                // The as-cast gives null if the status is not a DownUploadStatusInfo.
                ReportStatus(0, status as DownUploadStatusInfo);
            });
            csd.delegateServerData += new ServerData.DelegateServer((obj) =>
            {
                returnData = obj;
                waitHandle.Set();
            });
            AddChildWorker(csd);
            csd.DownloadFile<DownloadFileTO>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_FILES + "/" + attId + "?userSeq=" + userSeq, downPath, new DownloadFileTO());
            // WaitOne has no timeout, so this thread waits until the completion callback fires.
            waitHandle.WaitOne();

            // The GOException case is excluded before the authentication check because it is not a
            // BaseTransObject. A rejected session restarts the whole download to the same path.
            if (returnData.GetType() != typeof(GOException) && IsUnAuthenticate(returnData as BaseTransObject))
            {
                return DownLoadFileToServer(attId, downPath, userSeq);
            }
            return returnData;
        }

        private void SetDownloadResult(object returnData)
        {
            if (returnData.GetType() == typeof(GOException))
            {
                SetResult(MakeResult((returnData as GOException).GoCode, (returnData as GOException).GoMessage, returnData));
                return;
            }
            BaseTransObject bto = returnData as BaseTransObject;
            SetResult(MakeResult(bto.code, bto.message, bto.name, returnData));
        }

        private void MultiDownLoadFileToServer(List<AttachFileSpeech> list, string userSeq, string folder)
        {
            object ret = null;
            foreach (AttachFileSpeech afs in list)
            {
                // Cancellation is checked before each file; it returns without calling SetResult,
                // so a cancelled batch reports no result.
                if (isWorkerCancel)
                {
                    return;
                }
                ret = DownLoadFileToServer(afs.uploadFile.attId, Path.Combine(folder, Path.GetFileName(afs.uploadFile.attName)), userSeq);
                // The loop stops at the first failure. For example, with three images and the
                // second one failing, the third is never fetched and the second's failure is
                // reported. When every file succeeds, the last file's result is reported.
                if (ret.GetType() == typeof(GOException) || !((BaseTransObject)ret).code.Equals(GOExCode.SUCCESS))
                {
                    Logger.writeError("AttachFileWorker/MultiDownLoadFileToServer fail attId=" + afs.uploadFile.attId + ", ret=" + ret);
                    break;
                }
            }
            SetDownloadResult(ret);
        }
    }
}
