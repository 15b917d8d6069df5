/*
 * Runs the update download as a background command. UpdateCommand stores the parsed arguments in
 * the parameter map under a fixed key and starts CMD_UPDATE, and excuteCommand reads them back on
 * the worker. The command first empties the temp folder, then downloads to <temp>\<version>.exe.
 * It tries downURL as given, and if that fails it tries the server URL with downURL and the device
 * type appended. Each download blocks the worker thread until the server callback delivers a
 * result. Progress is sent through ReportStatus and the outcome through SetResult.
 */
using GroupOffice.Common;
using GOUpdate.Entity;
using System;
using System.ComponentModel;
using GroupOffice.Util;
using System.IO;
using System.Threading;
using GOUpdate.Properties;
using System.Windows;
using System.Windows.Controls;
using GOUpdate.Data;
using GOUpdate.TransObject;

namespace GOUpdate.Worker
{
    class UpdateWorker : WorkerBase
    {
        //exe다운 및 실행
        private const int CMD_UPDATE = 1;
        /// <summary>
        /// UpdateCommand stores the arguments under this key and excuteCommand reads them with it,
        /// so both must use the same key.
        /// </summary>
        private const string F_UPDATEARG = "UPDATEARG";
        //맵에서 case별 키값으로 쓰일키값


        private DownUploadStatusInfo mStatus = new DownUploadStatusInfo();
        //진행상태 관리하는 정보 선언
       


        //업데이트 클래스 모듈처리객체에 맵에담음.
        public void UpdateCommand(UpdateArgEntity updateArg)
        {
            mParamMap.Add(F_UPDATEARG, updateArg);
            // Started after the map entry is added, so the command finds its argument when it
            // runs.
            initCommand(CMD_UPDATE, true);
        }


        //조건에 따라 처리되는 메소드
        protected override void excuteCommand(object sender, DoWorkEventArgs e)
        {
            try
            {
                switch (mCommand)
                {

                    case CMD_UPDATE:
                        //기존 다운받아진 temp파일 삭제
                        TempDirClear();

                        UpdateArgEntity updateArg = (UpdateArgEntity)mParamMap[F_UPDATEARG];
                        //전달받은 경로에서 다운로드 실패시 서버 URL 경로로 exe다운 진행
                        if (!DownLoadUpdateFile(updateArg.downURL, updateArg.version))
                        {
                            // The first failure records an error result before the fallback is
                            // tried. The SUCCESS result below is set only if the fallback download
                            // works.
                            SetResult(GOExCode.ERR_C_WORKFLOW, Resources.MSG_ERR_HTTP, null);
                            //Download_extern
                            string urlStr1 = updateArg.serverUrl + updateArg.downURL + "?deviceType=" + updateArg.deviceType;
                            // Fallback URL: with serverUrl S, downURL /f and deviceType W, this
                            // requests S/f?deviceType=W. The version still names the saved file.
                            if (!DownLoadUpdateFile(urlStr1, updateArg.version))
                            {
                                SetResult(GOExCode.ERR_C_WORKFLOW, Resources.MSG_ERR_HTTP, null);
                                return;
                            }
                        }
                       

                        //exe파일 다운로드 경로
                        string DownPath = FileUtil.GetTempPath() + "\\" + updateArg.version + ".exe";

                        // This path matches the one DownLoadUpdateFile saved to, so the caller
                        // receives the location of the downloaded file.
                        SetResult(GOExCode.SUCCESS, string.Empty, DownPath);
                        break;
                        
                }
            }
            catch (Exception ex)
            {
                // Any exception, including IO errors while clearing the temp folder, is reported
                // with the HTTP error message and logged.
                SetResult(GOExCode.ERR_C_WORKFLOW, Resources.MSG_ERR_HTTP, null);
                Logger.writeError("excuteCommand Exception " + ex.Message);
            }
        }

       

        /// <summary>
        /// One status object is reused, so each report replaces the previous size and message.
        /// </summary>
        private void ReportUpdateStatus(int procSize, string message)
        {
            mStatus.currentSize = procSize;
            mStatus.messageKey = message;

            ReportStatus(ReportType.PROC_STATUS, mStatus);
        }


        //exe다운로드
        private bool DownLoadUpdateFile(string url, string version)
        {
            // A cancelled worker skips the request and counts as a failed download, so the
            // fallback attempt also returns false.
            if (isWorkerCancel)
            {
                return false;
            }

            bool isSuccess = true;

            Logger.writeInfo("DownLoadUpdateFile url=" + url);

            ReportUpdateStatus(0, "[" + version + "] " + Resources.LAB_DOWNLOADING);

            Object result = null;
            // The event handler signals this handle, which lets the calling thread wait for the
            // asynchronous download callback.
            AutoResetEvent waitHandle = new AutoResetEvent(false);

            //업데이트서버 데이터 다운로드처리
            UpdateServerData server = new UpdateServerData();
            server.delegateUpdate += (Object obj) =>
            {
                result = obj;
                waitHandle.Set();
            };

            server.DownloadFile(url, FileUtil.GetTempPath() + "\\" + version + ".exe");

            //다운로드요청 후 결과수신시까지 대기
            waitHandle.WaitOne();

            // A GOException result passes its code and message into the worker result and marks
            // the download as failed.
            if (result.GetType() == typeof(GOException))
            {
                SetResult(((GOException)result).GoCode, ((GOException)result).GoMessage, result);
                isSuccess = false;
            }
            else
            {
                DownloadFileTO transObj = result as DownloadFileTO;

                if (transObj.code.Equals(GOExCode.SUCCESS))
                {
                    // A completed download is reported at 30, followed by a one-second pause
                    // before returning.
                    ReportUpdateStatus(30, "[" + version + "] " + Resources.LAB_DOWNLOAD_COMPLETE);
                    Thread.Sleep(1000);
                }
                else
                {
                    SetResult(transObj.code, transObj.message, result);
                    isSuccess = false;
                }
            }

            return isSuccess;
        }


        
        //임시파일 삭제
        private void TempDirClear()
        {
            Logger.writeInfo("TempDirClear ");

            // Deletes every file and, recursively, every subfolder of the temp path, leaving the
            // folder itself. Progress is reported as 95 before the deletion and 100 after it.
            ReportUpdateStatus(95, Resources.LAB_TEMPDELETING);

            DirectoryInfo dirPath = new DirectoryInfo(FileUtil.GetTempPath());

            foreach (FileInfo dirFiles in dirPath.GetFiles())
            {
                dirFiles.Delete();
            }

            foreach (DirectoryInfo dirFiles in dirPath.GetDirectories())
            {
                dirFiles.Delete(true);
            }

            ReportUpdateStatus(100, Resources.LAB_TEMPDELET_COMPLETE);
            SetResult(GOExCode.SUCCESS, string.Empty, null);
        }
    }
}
