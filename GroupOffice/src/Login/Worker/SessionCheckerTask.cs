/*
 * Checks whether the server session is still alive and delivers the result to every caller waiting
 * on that check. Callers use the single instance from GetInstance; SessionCheckerCommand queues
 * each callback, and only the first caller in an idle period starts a separate SessionCheckerTask
 * that runs CMD_SESSION_CHECK. That worker requests the session URL, checks the reply with
 * SuccessCheckProcWithAuth, and tries once more on RETRY. Its completion handler takes and clears
 * the queued callbacks under lock, turns any result into an AliveTO, and calls each callback with
 * it.
 */
using System;
using System.Collections.Generic;
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Login.TransObject;
using GroupOffice.Properties;
using GroupOffice.Util;

namespace GroupOffice.Login.Worker
{
    /// <summary>
    /// 서버 세션이 살아 있는지 확인 (만료되었으면 다시 로그인) 후 결과를 넘김: GOGate 열기, 쪽지 창
    /// 확인 중에 들어온 요청은 같은 결과를 받는다.
    /// </summary>
    class SessionCheckerTask : ServerWorkerBase
    {
        private const int CMD_SESSION_CHECK = 1;

        private static SessionCheckerTask instance;
        /// <summary>
        /// The lock makes the lazy creation of the single instance happen at most once when several
        /// threads call GetInstance together.
        /// </summary>
        private static readonly object locker = new object();

        /// <summary>
        /// These are the callbacks waiting for the check in flight; the list is also the lock for
        /// itself and belongs to the shared instance, not to the worker created per check.
        /// </summary>
        private List<Action<AliveTO>> mWaiters = new List<Action<AliveTO>>();

        public static SessionCheckerTask GetInstance()
        {
            lock (locker)
            {
                if (instance == null)
                {
                    instance = new SessionCheckerTask();
                }
                return instance;
            }
        }

        public void SessionCheckerCommand(Action<AliveTO> value)
        {
            lock (mWaiters)
            {
                mWaiters.Add(value);
                // A count above one means a check is already running, so this callback is run when
                // that check completes.
                if (mWaiters.Count > 1)
                {
                    return;
                }
            }

            // A separate instance runs the request; its completion handler closes over the shared
            // instance's mWaiters.
            SessionCheckerTask task = new SessionCheckerTask();
            task.CommandComplete += (result) =>
            {
                List<Action<AliveTO>> waiters;
                lock (mWaiters)
                {
                    // The callbacks are copied and cleared inside the lock and then called outside
                    // it, so no lock is held during callbacks, and a callback that calls
                    // SessionCheckerCommand again starts a fresh check.
                    waiters = new List<Action<AliveTO>>(mWaiters);
                    mWaiters.Clear();
                }
                AliveTO alive = result.obj as AliveTO;
                // Error results carry no AliveTO, so one is built from the result's code, name and
                // message, and every waiter receives the same type.
                if (alive == null)
                {
                    alive = new AliveTO();
                    alive.code = result.code;
                    alive.name = result.name;
                    alive.message = result.message;
                }
                foreach (Action<AliveTO> waiter in waiters)
                {
                    waiter(alive);
                }
            };
            task.initCommand(CMD_SESSION_CHECK);
        }

        protected override void excuteCommand(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                switch (mCommand)
                {
                    case CMD_SESSION_CHECK:
                        // true allows exactly one retry when the first check returns RETRY.
                        SessionCheck(true);
                        break;
                }
            }
            catch (GOException ge)
            {
                Logger.writeError("SessionCheckerTask/excuteCommand GOException ", ge.GoCode, " ", ge.GoMessage);
                SetResult(MakeResult(ge.GoCode, ge.GoMessage, null));
            }
            catch (Exception err)
            {
                // A GOException keeps the server's code and message; any other exception becomes
                // ERR_C_SYSTEM with the generic system message.
                Logger.writeError("SessionCheckerTask/excuteCommand Exception ", err.Message);
                SetResult(MakeResult(GOExCode.ERR_C_SYSTEM, Resources.MSG_ERR_SYSTEM, null));
            }
        }

        private void SessionCheck(bool retry)
        {
            ServerData xData = new ServerData();
            xData.SetUseSSL(ApplicationCommonData.data.IsHttps);
            xData.SetIgnoreSSL(ApplicationCommonData.data.IgnoreSSL);
            AliveTO alive = xData.GetSyncCommand<AliveTO>(UrlManager.GetServerContext() + UrlManager.URL_USER_SESSION);

            // SUCCESS passes the AliveTO on. The first RETRY repeats the request with retry false,
            // and a second RETRY reports the server's code, message and name.
            SuccessCheckType check = SuccessCheckProcWithAuth(alive);
            if (check == SuccessCheckType.SUCCESS)
            {
                SetResult(MakeResult(GOExCode.SUCCESS, string.Empty, alive));
            }
            else if (check == SuccessCheckType.RETRY)
            {
                if (retry)
                {
                    SessionCheck(false);
                }
                else
                {
                    SetResult(MakeResult(alive.code, alive.message, alive.name, null));
                }
            }
        }
    }
}
