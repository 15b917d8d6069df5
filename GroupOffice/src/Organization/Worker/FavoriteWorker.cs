/*
 * Background worker that adds or removes one favorite user on the server. A caller picks the
 * action with AddFavoriteUserCommand or DeleteFavoriteUserCommand, which store the user id in
 * mParamMap and pass a command number to initCommand; excuteCommand later reads both back and
 * dispatches to the matching server call. Each call sends the id in a one-element ids list to the
 * favorite URL, repeats itself when the response is unauthenticated, and reports the server code,
 * message and response, or a logged error, through SetResult.
 */
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Organization.TransObject;
using GroupOffice.Properties;
using GroupOffice.Util;
using System;
using System.ComponentModel;

namespace GroupOffice.Organization.Worker
{
    class FavoriteWorker : ServerWorkerBase
    {
        const int CMD_ADD_FAVORITE_USER = 1;
        const int CMD_DEL_FAVORITE_USER = 2;
        const string F_USERID = "USERID";



        public void AddFavoriteUserCommand(string userId)
        {
            mParamMap.Add(F_USERID, userId);
            initCommand(CMD_ADD_FAVORITE_USER, true);
        }

        public void DeleteFavoriteUserCommand(string userId)
        {
            mParamMap.Add(F_USERID, userId);
            initCommand(CMD_DEL_FAVORITE_USER, true);
        }

        protected override void excuteCommand(object sender, DoWorkEventArgs e)
        {
            // A command other than the two constants matches no case, so nothing runs and no
            // result is set.
            switch (mCommand)
            {
                case CMD_ADD_FAVORITE_USER:
                    // The id is read back under the same F_USERID key the command method stored it
                    // with, and cast back to string.
                    AddFavoriteUserToServer((string)mParamMap[F_USERID]);
                    break;
                case CMD_DEL_FAVORITE_USER:
                    DelFavoriteUserToServer((String)mParamMap[F_USERID]);
                    break;
            }
        }

        private void AddFavoriteUserToServer(string userId)
        {
            // Returns without setting any result once the worker has been cancelled.
            if (isWorkerCancel) return;
            var serverData = new ServerData();

            AddFavoriteUserTO resultOut = new AddFavoriteUserTO();
            var reqTrans = new AddFavoriteReqTO();
            reqTrans.ids.Add(userId);
            reqTrans.IsQueryString = false;
            try
            {
                resultOut = serverData.PostSyncCommand<AddFavoriteUserTO>(UrlManager.GetServerContext() + UrlManager.URL_USER_FAVORITE, reqTrans);
                // On an unauthenticated response the same call is repeated with the same id; there
                // is no retry count, so it keeps repeating while that response comes back.
                if (IsUnAuthenticate(resultOut))
                {
                    AddFavoriteUserToServer(userId);
                }
                else
                {
                    // On success the first returned entry's id is replaced with the requested user
                    // id, so consumers see the id they asked for; this needs data to hold at least
                    // one entry.
                    if (resultOut.code.Equals(GOExCode.SUCCESS))
                    {
                        resultOut.data[0].id = userId;
                    }
                    // A non-success code still goes through SetResult with the server's code and
                    // message, so the receiver must check the code.
                    SetResult(MakeResult(resultOut.code, resultOut.message, resultOut.name, resultOut));
                }
            }
            catch (GOException ex)
            {
                Logger.writeError(new String[]{"FavoriteWorker/AddFavoriteUserToServer GOException ",
                             ex.Message});
                // GOException carries its own code and message, which are passed on unchanged.
                SetResult(MakeResult(ex.GoCode, ex.GoMessage, ex));
            }
            catch (Exception ex)
            {
                Logger.writeError(new String[]{"FavoriteWorker/AddFavoriteUserToServer Exception ",
                             ex.Message});
                // Any other exception is reported with the generic workflow error code and
                // message.
                SetResult(MakeResult(GOExCode.ERR_C_WORKFLOW, Resources.MSG_ERR_WORKFLOW, ex));
            }
        }

        private void DelFavoriteUserToServer(string userId)
        {
            // Same cancel check as the add path: no request and no result.
            if (isWorkerCancel) return;

            var serverData = new ServerData();

            try
            {
                var reqTrans = new DeleteFavoriteReqTO();
                reqTrans.ids.Add(userId);
                reqTrans.IsQueryString = false;
                DeleteFavoriteUserTO resultOut = new DeleteFavoriteUserTO();
                // Uses DeleteSyncCommand on the same URL that the add posts to.
                resultOut = serverData.DeleteSyncCommand<DeleteFavoriteUserTO>(UrlManager.GetServerContext() + UrlManager.URL_USER_FAVORITE, reqTrans);
                if (IsUnAuthenticate(resultOut))
                {
                    // Repeats the delete with the same id on an unauthenticated response, with no
                    // retry limit.
                    DelFavoriteUserToServer(userId);
                }
                else
                {
                    // ids may be null after the response is read, so it is created before the
                    // requested id is appended; the receiver then finds the target id in ids
                    // whatever the result code.
                    if (resultOut.ids == null) resultOut.ids = new System.Collections.Generic.List<string>();
                    resultOut.ids.Add(userId);
                    SetResult(MakeResult(resultOut.code, resultOut.message, resultOut.name, resultOut));
                }
            }
            catch (GOException ex)
            {
                Logger.writeError(new String[]{"FavoriteWorker/DelFavoriteUserToServer GOException ",
                             ex.Message});
                SetResult(MakeResult(ex.GoCode, ex.GoMessage, ex));
            }
            catch (Exception ex)
            {
                Logger.writeError(new String[]{"FavoriteWorker/DelFavoriteUserToServer Exception ",
                             ex.Message});
                SetResult(MakeResult(GOExCode.ERR_C_WORKFLOW, Resources.MSG_ERR_WORKFLOW, ex));
            }
        }
    }
}
