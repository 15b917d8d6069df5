/*
 * Runs notification REST calls for NoticePage, one command per worker instance. A public method
 * stores any argument in the inherited mParamMap under an F_ key, then calls initCommand with a
 * CMD_ id. excuteCommand, whose signature is that of a BackgroundWorker DoWork handler, reads that
 * id and the stored argument and runs the matching private method. Each private method makes one
 * synchronous ServerData call and turns an exception into the result object. It passes the result
 * to SuccessCheckProcWithAuth and publishes it with SetResult on SUCCESS, or calls itself again on
 * RETRY.
 */
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Notice.TransObject;
using GroupOffice.Util;
using System;

namespace GroupOffice.Notice.Worker
{
    class NotiWorker : ServerWorkerBase
    {
        /// <summary>
        /// Command ids that connect each public method to its branch in excuteCommand; each id must
        /// stay unique.
        /// </summary>
        private const int CMD_GET_NOTI_COUNT = 1;
        private const int CMD_GET_NOTI = 2;
        private const int CMD_GET_MY_NEWS = 3;
        private const int CMD_DELETE_NOTI = 4;
        private const int CMD_DELETE_NOTI_ITEM = 5;
        private const int CMD_CLEAR_NEW_NOTI = 6;
        private const int CMD_CLEAR_NOTI = 7;

        /// <summary>
        /// mParamMap keys that carry the request arguments from the public methods to the worker
        /// side.
        /// </summary>
        private const string F_NOTIREQTO = "NOTIREQTO";
        private const string F_NOTIID = "NOTIID";

        public void GetNotiCountCommand()
        {
            initCommand(CMD_GET_NOTI_COUNT);
        }

        /// <summary>
        /// The request object must be stored before initCommand so that the GetNoti branch can read
        /// it back.
        /// </summary>
        public void GetNotiCommand(NoticeReqTO nrto)
        {
            mParamMap.Add(F_NOTIREQTO, nrto);
            initCommand(CMD_GET_NOTI);
        }

        public void GetMyNewsCommand()
        {
            initCommand(CMD_GET_MY_NEWS);
        }

        public void ClearNewNotiCommand()
        {
            initCommand(CMD_CLEAR_NEW_NOTI);
        }

        public void DeleteNoticeCommand()
        {
            initCommand(CMD_DELETE_NOTI);
        }

        /// <summary>
        /// The id is stored first so that the delete branch can read it from mParamMap under
        /// F_NOTIID.
        /// </summary>
        public void DeleteNoticeItemCommand(String id)
        {
            mParamMap.Add(F_NOTIID, id);
            initCommand(CMD_DELETE_NOTI_ITEM);
        }

        public void ClearNoticeCommand()
        {
            initCommand(CMD_CLEAR_NOTI);
        }

        /// <summary>
        /// Dispatches on the command id saved by initCommand. An id with no case here does nothing,
        /// so no result is set.
        /// </summary>
        protected override void excuteCommand(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            switch (mCommand)
            {
                case CMD_GET_NOTI_COUNT:
                    GetNotiCount();
                    break;
                case CMD_GET_NOTI:
                    // The cast with as gives null if the stored value is not a NoticeReqTO.
                    NoticeReqTO nrto = mParamMap[F_NOTIREQTO] as NoticeReqTO;
                    GetNoti(nrto);
                    break;
                case CMD_GET_MY_NEWS:
                    GetMyNews();
                    break;
                case CMD_DELETE_NOTI:
                    DeleteNotice();
                    break;
                case CMD_DELETE_NOTI_ITEM:
                    DeleteNoticeItem(mParamMap[F_NOTIID] as string);
                    break;
                case CMD_CLEAR_NEW_NOTI:
                    ClearNewNoti();
                    break;
                case CMD_CLEAR_NOTI:
                    ClearNotice();
                    break;
            }
        }

        /// <summary>
        /// Sends a DELETE to the notification URL with the id appended as the last path segment.
        /// The id goes into the URL without encoding.
        /// </summary>
        private void DeleteNoticeItem(String id)
        {
            if (isWorkerCancel) return;

            object result = null;
            try
            {
                ServerData serverData = new ServerData();
                string tag = this.GetType().Name + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name;

                result = serverData.DeleteSyncCommand<DeleteNotiTO>(UrlManager.GetServerContext() + UrlManager.URL_MY_NOTI + "/" + id);
            }
            catch (Exception e)
            {
                // The exception itself becomes the result, so SuccessCheckProcWithAuth sees the
                // failure and decides whether to retry.
                result = e;
                Logger.writeError(new String[] { "NotiWorker/DeleteNoticeItem Exception " + e.Message });
            }

            SuccessCheckType successType = SuccessCheckProcWithAuth(result);

            // Only SUCCESS publishes a result; other outcomes leave publishing to whatever
            // SuccessCheckProcWithAuth itself does.
            if (successType == SuccessCheckType.SUCCESS)
            {
                BaseTransObject to = (BaseTransObject)result;
                SetResult(MakeResult(to.code, to.message, result));
            }
            else if (successType == SuccessCheckType.RETRY)
            {
                // A retry is a recursive call, so the cancel check at the top is made again before
                // each new attempt.
                DeleteNoticeItem(id);
            }
        }

        /// <summary>
        /// Sends a DELETE to the base notification URL, which removes every notification of the
        /// user; its outcome handling matches DeleteNoticeItem.
        /// </summary>
        private void DeleteNotice()
        {
            if (isWorkerCancel) return;

            object result = null;
            try
            {
                ServerData serverData = new ServerData();
                result = serverData.DeleteSyncCommand<DeleteNotiTO>(UrlManager.GetServerContext() + UrlManager.URL_MY_NOTI);
            }
            catch (Exception e)
            {
                result = e;
                Logger.writeError(new String[] { "NotiWorker/DeleteNotice Exception " + e.Message });
            }

            SuccessCheckType successType = SuccessCheckProcWithAuth(result);

            if (successType == SuccessCheckType.SUCCESS)
            {
                BaseTransObject to = (BaseTransObject)result;
                SetResult(MakeResult(to.code, to.message, result));
            }
            else if (successType == SuccessCheckType.RETRY)
            {
                DeleteNotice();
            }
        }

        /// <summary>
        /// Fetches the "my news" summary with a 30-second throttle on the shared "mynews" checker.
        /// Within 30 seconds of the last success it returns that cached result without a network
        /// call. Example: a call 12 s after a success gets the stored object back, while a call at
        /// 31 s contacts the server again.
        /// </summary>
        private void GetMyNews()
        {
            if (isWorkerCancel) return;

            object result = null;

            if (RequstTimeCheckerFactory.getInstance().getChecker("mynews").GetLastAccessDiffSec() < 30)
            {
                Logger.writeInfo(new String[] { "Access Delay MyNews Reqeust diff=" + RequstTimeCheckerFactory.getInstance().getChecker("mynews").GetLastAccessDiffSec() });
                // The cached object is the one stored at the last success, so it is assumed to be
                // a BaseTransObject; before any success has been stored, this depends on what the
                // checker returns.
                result = RequstTimeCheckerFactory.getInstance().getChecker("mynews").GetLastedResultObject();
                SetResult(MakeResult((result as BaseTransObject).code, (result as BaseTransObject).message, result));
                return;
            }

            try
            {
                ServerData serverData = new ServerData();
                string tag = this.GetType().Name + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name;

                result = serverData.GetSyncCommand<MyNewsTO>(UrlManager.GetServerContext() + UrlManager.URL_MY_NEWS);
            }
            catch (Exception e)
            {
                result = e;
                Logger.writeError(new String[] { "NotiWorker/GetMyNews Exception " + e.Message });
            }

            SuccessCheckType successType = SuccessCheckProcWithAuth(result);

            if (successType == SuccessCheckType.SUCCESS)
            {
                // The timer is restarted and the result is cached only on success, so failures
                // never extend the throttle window.
                RequstTimeCheckerFactory.getInstance().getChecker("mynews").ResetLastedTime();
                RequstTimeCheckerFactory.getInstance().getChecker("mynews").SetLastedResultObject(result);
                BaseTransObject to = (BaseTransObject)result;
                SetResult(MakeResult(to.code, to.message, result));
            }
            else if (successType == SuccessCheckType.RETRY)
            {
                GetMyNews();
            }
        }

        /// <summary>
        /// Fetches the notification count from its own count URL, with the same exception, success
        /// and retry handling as the other commands.
        /// </summary>
        private void GetNotiCount()
        {
            if (isWorkerCancel) return;

            object result = null;
            try
            {
                ServerData serverData = new ServerData();
                result = serverData.GetSyncCommand<NoticeCountTO>(UrlManager.GetServerContext() + UrlManager.URL_NOTI_COUNT);
            }
            catch (Exception e)
            {
                result = e;
                Logger.writeError(new String[] { "NotiWorker/GetNotiCount Exception " + e.Message });
            }

            SuccessCheckType successType = SuccessCheckProcWithAuth(result);

            if (successType == SuccessCheckType.SUCCESS)
            {
                BaseTransObject to = (BaseTransObject)result;
                SetResult(MakeResult(to.code, to.message, result));
            }
            else if (successType == SuccessCheckType.RETRY)
            {
                GetNotiCount();
            }
        }

        /// <summary>
        /// Sends the list request with nrto supplying the page and offset parameters. A retry
        /// reuses the same nrto, so it asks for the same page again.
        /// </summary>
        private void GetNoti(NoticeReqTO nrto)
        {
            if (isWorkerCancel) return;

            object result = null;
            try
            {
                ServerData serverData = new ServerData();
                result = serverData.GetSyncCommand<NoticeTO>(UrlManager.GetServerContext() + UrlManager.URL_NOTI, nrto);
            }
            catch (Exception e)
            {
                result = e;
                Logger.writeError(new String[] { "NotiWorker/GetNoti Exception " + e.Message });
            }

            SuccessCheckType successType = SuccessCheckProcWithAuth(result);

            if (successType == SuccessCheckType.SUCCESS)
            {
                BaseTransObject to = (BaseTransObject)result;
                SetResult(MakeResult(to.code, to.message, result));
            }
            else if (successType == SuccessCheckType.RETRY)
            {
                GetNoti(nrto);
            }
        }

        /// <summary>
        /// Sends a PUT with a null body to the home "new notification" URL to reset the new-count
        /// on the server.
        /// </summary>
        private void ClearNewNoti()
        {
            if (isWorkerCancel) return;

            object result = null;
            try
            {
                ServerData serverData = new ServerData();

                result = serverData.PutSyncCommand<ClearNewNotiTO>(UrlManager.GetServerContext() + UrlManager.ULR_HOME_NOTI_NEW, null);
            }
            catch (Exception e)
            {
                result = e;
                Logger.writeError(new String[] { "NotiWorker/ClearNewNoti Exception " + e.Message });
            }

            SuccessCheckType successType = SuccessCheckProcWithAuth(result);

            if (successType == SuccessCheckType.SUCCESS)
            {
                BaseTransObject to = (BaseTransObject)result;
                SetResult(MakeResult(to.code, to.message, result));
            }
            else if (successType == SuccessCheckType.RETRY)
            {
                ClearNewNoti();
            }
        }

        /// <summary>
        /// Marks every notice read by sending a GET, not a PUT, to the "read all" URL; the response
        /// carries no payload beyond the base fields.
        /// </summary>
        private void ClearNotice()
        {
            if (isWorkerCancel) return;

            object result = null;
            try
            {
                ServerData serverData = new ServerData();
                string tag = this.GetType().Name + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name;

                result = serverData.GetSyncCommand<ClearNoticeTO>(UrlManager.GetServerContext() + UrlManager.ULR_MY_NOTI_READALL);
            }
            catch (Exception e)
            {
                result = e;
                Logger.writeError(new String[] { "NotiWorker/ClearNotice Exception " + e.Message });
            }

            SuccessCheckType successType = SuccessCheckProcWithAuth(result);

            if (successType == SuccessCheckType.SUCCESS)
            {
                BaseTransObject to = (BaseTransObject)result;
                SetResult(MakeResult(to.code, to.message, result));
            }
            else if (successType == SuccessCheckType.RETRY)
            {
                ClearNotice();
            }
        }
    }
}
