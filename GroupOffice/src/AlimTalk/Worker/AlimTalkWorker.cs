/*
 * Each public Command method stores its inputs in mParamMap under an F_ key and calls initCommand
 * with a command number. excuteCommand, which has the DoWork handler signature, then switches on
 * mCommand, reads the values back and calls the matching private method. Each private method
 * builds a URL from the server context and a pubsub path, makes a blocking ServerData call, and
 * turns any exception into the result object. CheckResult passes that object to
 * SuccessCheckProcWithAuth; on SUCCESS it publishes a result with SetResult, and on RETRY the
 * calling method repeats itself with the same arguments. Keys written by a Command method must
 * match the keys read in excuteCommand.
 */
using GroupOffice.AlimTalk.TransObject;
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Util;
using System;
using System.ComponentModel;

namespace GroupOffice.AlimTalk.Worker
{
    /// <summary>
    /// 알림톡(pubsub) 목록, 상세, 삭제, 보내기(전체/대상 지정), 사용자 그룹 목록
    /// </summary>
    class AlimTalkWorker : ServerWorkerBase
    {
        /// <summary>
        /// Command numbers only need to be distinct within this worker, because excuteCommand
        /// switches on them.
        /// </summary>
        private const int CMD_TALK_LIST = 1;
        private const int CMD_TALK_DETAIL = 2;
        private const int CMD_TALK_REMOVE = 3;
        private const int CMD_SEND_PUBSUB = 4;
        private const int CMD_USERGROUP_LIST = 5;

        /// <summary>
        /// The message path serves list, detail, delete and send; the user group list has its own
        /// path.
        /// </summary>
        private const string URL_PUBSUB_MESSAGE = "/api/pubsub/message";
        private const string URL_PUBSUB_USERGROUP = "/api/pubsub/usergroup";

        /// <summary>
        /// mParamMap keys: the Command methods write values under them, and excuteCommand reads
        /// them back by the same names.
        /// </summary>
        private const string F_PAGE = "PAGE";
        private const string F_OFFSET = "OFFSET";
        private const string F_MESSAGEID = "MESSAGEID";
        private const string F_USERSEQ = "USERSEQ";
        private const string F_SENDREQTO = "SENDREQTO";

        public void GetTalkListCommand(int page, int offset)
        {
            // Stored as ints because excuteCommand casts them straight back to int.
            mParamMap.Add(F_PAGE, page);
            mParamMap.Add(F_OFFSET, offset);
            initCommand(CMD_TALK_LIST);
        }

        public void GetTalkDetailCommand(string messageId, string userSeq)
        {
            mParamMap.Add(F_MESSAGEID, messageId);
            mParamMap.Add(F_USERSEQ, userSeq);
            initCommand(CMD_TALK_DETAIL);
        }

        public void RemoveTalkCommand(string messageId, string userSeq)
        {
            mParamMap.Add(F_MESSAGEID, messageId);
            mParamMap.Add(F_USERSEQ, userSeq);
            initCommand(CMD_TALK_REMOVE);
        }

        public void SendPubsubCompanyCommand(string userSeq, string message)
        {
            // A send to everyone is the targeted send with accessTarget set to null.
            SendPubsubCircleCommand(userSeq, message, null);
        }

        public void SendPubsubCircleCommand(string userSeq, string message, CircleData target)
        {
            SendPubsubReqTO reqTO = new SendPubsubReqTO();
            reqTO.userSeq = userSeq;
            reqTO.message = message;
            // The XMPP resource is read from the shared data at call time, so it must already be
            // set when a message is sent.
            reqTO.resource = ApplicationCommonData.data.Xmpp.Resource;
            reqTO.accessTarget = target;
            reqTO.IsQueryString = false;
            mParamMap.Add(F_SENDREQTO, reqTO);
            initCommand(CMD_SEND_PUBSUB);
        }

        public void GetUserGroupListCommand()
        {
            // Takes no inputs, so nothing is written to mParamMap.
            initCommand(CMD_USERGROUP_LIST);
        }

        protected override void excuteCommand(object sender, DoWorkEventArgs e)
        {
            // An unknown command number matches no case, so nothing runs and no result is set.
            switch (mCommand)
            {
                case CMD_TALK_LIST:
                    // The int casts throw if the value is missing or of another type, while the
                    // "as string" reads give null instead.
                    GetTalkList((int)mParamMap[F_PAGE], (int)mParamMap[F_OFFSET]);
                    break;
                case CMD_TALK_DETAIL:
                    GetTalkDetail(mParamMap[F_MESSAGEID] as string, mParamMap[F_USERSEQ] as string);
                    break;
                case CMD_TALK_REMOVE:
                    RemoveTalk(mParamMap[F_MESSAGEID] as string, mParamMap[F_USERSEQ] as string);
                    break;
                case CMD_SEND_PUBSUB:
                    SendPubsub(mParamMap[F_SENDREQTO] as SendPubsubReqTO);
                    break;
                case CMD_USERGROUP_LIST:
                    GetUserGroupList();
                    break;
            }
        }

        private void GetTalkList(int page, int offset)
        {
            // A cancelled worker returns before any request, so no result is set.
            if (isWorkerCancel) return;

            object result = null;
            try
            {
                ServerData serverData = new ServerData();
                // Example: page 2 and offset 20 give the server context +
                // "/api/pubsub/message?page=2&offset=20".
                result = serverData.GetSyncCommand<AlimTalkListTO>(UrlManager.GetServerContext() + URL_PUBSUB_MESSAGE + "?page=" + page + "&offset=" + offset);
            }
            catch (Exception e)
            {
                // The exception becomes the result so CheckResult can classify it the same way as
                // a reply.
                result = e;
                Logger.writeError(new String[] { "AlimTalkWorker/GetTalkList Exception " + e.Message });
            }

            // RETRY calls this method again with the same arguments; the cancel check at the top
            // is what stops the repetition once the worker has been cancelled.
            if (CheckResult(result) == SuccessCheckType.RETRY)
            {
                GetTalkList(page, offset);
            }
        }

        private void GetTalkDetail(string messageId, string userSeq)
        {
            if (isWorkerCancel) return;

            object result = null;
            try
            {
                ServerData serverData = new ServerData();
                // Example: messageId "m1" and userSeq "u1" give the server context +
                // "/api/pubsub/message/m1?userSeq=u1".
                result = serverData.GetSyncCommand<AlimTalkDetailTO>(UrlManager.GetServerContext() + URL_PUBSUB_MESSAGE + "/" + messageId + "?userSeq=" + userSeq);
            }
            catch (Exception e)
            {
                result = e;
                Logger.writeError(new String[] { "AlimTalkWorker/GetTalkDetail Exception " + e.Message });
            }

            if (CheckResult(result) == SuccessCheckType.RETRY)
            {
                GetTalkDetail(messageId, userSeq);
            }
        }

        private void RemoveTalk(string messageId, string userSeq)
        {
            if (isWorkerCancel) return;

            object result = null;
            try
            {
                ServerData serverData = new ServerData();
                // Uses the same URL shape as the detail request but sends a DELETE; only the base
                // reply fields are expected back.
                result = serverData.DeleteSyncCommand<BaseTransObject>(UrlManager.GetServerContext() + URL_PUBSUB_MESSAGE + "/" + messageId + "?userSeq=" + userSeq);
            }
            catch (Exception e)
            {
                result = e;
                Logger.writeError(new String[] { "AlimTalkWorker/RemoveTalk Exception " + e.Message });
            }

            if (CheckResult(result) == SuccessCheckType.RETRY)
            {
                RemoveTalk(messageId, userSeq);
            }
        }

        private void SendPubsub(SendPubsubReqTO reqTO)
        {
            if (isWorkerCancel) return;

            object result = null;
            try
            {
                ServerData serverData = new ServerData();
                // The request object is POSTed to the message path itself, with no message id in
                // the URL.
                result = serverData.PostSyncCommand<BaseTransObject>(UrlManager.GetServerContext() + URL_PUBSUB_MESSAGE, reqTO);
            }
            catch (Exception e)
            {
                result = e;
                Logger.writeError(new String[] { "AlimTalkWorker/SendPubsub Exception " + e.Message });
            }

            if (CheckResult(result) == SuccessCheckType.RETRY)
            {
                SendPubsub(reqTO);
            }
        }

        private void GetUserGroupList()
        {
            if (isWorkerCancel) return;

            object result = null;
            try
            {
                ServerData serverData = new ServerData();
                // A fixed URL with no parameters.
                result = serverData.GetSyncCommand<UserGroupListTO>(UrlManager.GetServerContext() + URL_PUBSUB_USERGROUP);
            }
            catch (Exception e)
            {
                result = e;
                Logger.writeError(new String[] { "AlimTalkWorker/GetUserGroupList Exception " + e.Message });
            }

            if (CheckResult(result) == SuccessCheckType.RETRY)
            {
                GetUserGroupList();
            }
        }

        private SuccessCheckType CheckResult(object result)
        {
            // The auth-aware check classifies the result; only SUCCESS publishes a result here,
            // and other outcomes are returned for the caller to act on, RETRY being the one the
            // callers repeat on.
            SuccessCheckType successType = SuccessCheckProcWithAuth(result);

            if (successType == SuccessCheckType.SUCCESS)
            {
                // On SUCCESS the result is treated as a reply object: its code, message and name,
                // along with the whole reply, go into the published result.
                BaseTransObject to = (BaseTransObject)result;
                SetResult(MakeResult(to.code, to.message, to.name, result));
            }

            return successType;
        }
    }
}
