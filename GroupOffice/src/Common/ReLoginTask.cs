using System;
using System.Collections.Generic;
using GroupOffice.Common.Server;
using GroupOffice.Login.TransObject;
using GroupOffice.Properties;
using GroupOffice.Util;

namespace GroupOffice.Common
{
    /// <summary>
    /// 세션 만료(401 common.unauthenticated) 때 저장된 계정으로 다시 로그인 (ServerWorkerBase),
    /// 다른 PC 로그인 알림(auth) 때 내 세션이 살아 있는지 확인 (MainWindow)
    /// 여러 작업이 함께 만료를 만나면 한 번만 로그인하고 결과를 모두에게 넘긴다.
    /// </summary>
    class ReLoginTask : ServerWorkerBase
    {
        /// <summary>
        /// Command ids passed to initCommand and switched on in excuteCommand.
        /// </summary>
        private const int CMD_RELOGIN = 1;
        private const int CMD_CHECK_CONFLICT_SESSION = 2;

        private const string F_SESSIONID = "SESSIONID";

        /// <summary>
        /// The shared instance only keeps the waiter list. Each command runs on a new ReLoginTask
        /// of its own.
        /// </summary>
        private static ReLoginTask instance;
        private static readonly object locker = new object();

        private List<Action<LoginTO>> mReLoginWaiters = new List<Action<LoginTO>>();

        public static ReLoginTask GetInstance()
        {
            lock (locker)
            {
                if (instance == null)
                {
                    instance = new ReLoginTask();
                }
                return instance;
            }
        }

        public void ReLoginCommand(Action<LoginTO> value)
        {
            // The first caller starts the login. Callers arriving while it runs only join the list
            // and receive the same result.
            lock (mReLoginWaiters)
            {
                mReLoginWaiters.Add(value);
                if (mReLoginWaiters.Count > 1)
                {
                    return;
                }
            }

            ReLoginTask task = new ReLoginTask();
            task.CommandComplete += (result) =>
            {
                List<Action<LoginTO>> waiters;
                lock (mReLoginWaiters)
                {
                    // The list is copied and cleared under the lock, and the waiters are called
                    // outside it. A waiter that calls ReLoginCommand again then finds the list
                    // empty and starts a fresh login.
                    waiters = new List<Action<LoginTO>>(mReLoginWaiters);
                    mReLoginWaiters.Clear();
                }
                // Converted once; every waiter gets the same LoginTO object.
                LoginTO lto = ToLoginTO(result);
                foreach (Action<LoginTO> waiter in waiters)
                {
                    waiter(lto);
                }
            };
            task.initCommand(CMD_RELOGIN);
        }

        /// <summary>
        /// Conflict checks are not merged: each call makes its own request and calls back only its
        /// own caller.
        /// </summary>
        public void CheckConflictSessionCommand(string sessionId, Action<LoginTO> value)
        {
            ReLoginTask task = new ReLoginTask();
            task.mParamMap.Add(F_SESSIONID, sessionId);
            task.CommandComplete += (result) => value(ToLoginTO(result));
            task.initCommand(CMD_CHECK_CONFLICT_SESSION);
        }

        /// <summary>
        /// A result without a LoginTO, such as a failure or a check that succeeded with no object,
        /// is turned into one from code, name and message. Callers never receive null.
        /// </summary>
        private static LoginTO ToLoginTO(CommandResultTO result)
        {
            LoginTO lto = result.obj as LoginTO;
            if (lto == null)
            {
                lto = new LoginTO();
                lto.code = result.code;
                lto.name = result.name;
                lto.message = result.message;
            }
            return lto;
        }

        /// <summary>
        /// Exceptions become error results instead of escaping the worker. Any other GOException
        /// keeps its own code, and anything else is reported as ERR_C_SYSTEM.
        /// </summary>
        protected override void excuteCommand(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                switch (mCommand)
                {
                    case CMD_RELOGIN:
                        ReLogin();
                        break;
                    case CMD_CHECK_CONFLICT_SESSION:
                        CheckConflictSession(mParamMap[F_SESSIONID] as string);
                        break;
                }
            }
            catch (GOException ge)
            {
                Logger.writeError("ReLoginTask/excuteCommand GOException ", ge.GoCode, " ", ge.GoMessage);
                SetResult(MakeResult(ge.GoCode, ge.GoMessage, null));
            }
            catch (Exception err)
            {
                Logger.writeError("ReLoginTask/excuteCommand Exception ", err.Message);
                SetResult(MakeResult(GOExCode.ERR_C_SYSTEM, Resources.MSG_ERR_SYSTEM, null));
            }
        }

        private ServerData NewServerData()
        {
            ServerData xData = new ServerData();
            xData.SetUseSSL(ApplicationCommonData.data.IsHttps);
            xData.SetIgnoreSSL(ApplicationCommonData.data.IgnoreSSL);
            return xData;
        }

        // 로그인 페이지가 저장한 아이디/비밀번호로 다시 로그인
        private void ReLogin()
        {
            Logger.writeInfo("ReLoginTask/ReLogin()");
            LoginReqTO lrto = new LoginReqTO();
            lrto.IsQueryString = false;
            lrto.username = ApplicationConfigData.GetConfig().GetUserID();
            lrto.password = ApplicationConfigData.GetConfig().GetPassword();
            lrto.companyId = ApplicationCommonData.data.CurruntCompany.CompanyId;
            lrto.locale = LocaleUtil.GetLocaleStringToLogin();

            ServerData xData = NewServerData();
            xData.SetGOKeep(false);
            LoginTO lto = xData.PostSyncCommand<LoginTO>(UrlManager.GetServerContext() + UrlManager.URL_LOGIN + "?lang=" + LocaleUtil.GetLocaleStringToLogin(), lrto);
            lrto.Dispose();
            // SUCCESS is set only when SuccessCheckProc accepts the reply. Otherwise no result is
            // set here.
            if (SuccessCheckProc(lto))
            {
                SetResult(MakeResult(GOExCode.SUCCESS, string.Empty, lto));
            }
        }

        // 알림의 세션이 내 세션이 아니면, 내 세션이 아직 유효한지 서버에 확인
        private void CheckConflictSession(string sessionId)
        {
            Logger.writeInfo("ReLoginTask/CheckConflictSession()");
            // A notification carrying our own cookie session comes from our own login, so it
            // succeeds without a request. A null sessionId always goes to the server.
            if (sessionId != null && sessionId.Equals(CookieManager.getCurrentCookieSessionID()))
            {
                SetResult(MakeResult(GOExCode.SUCCESS, string.Empty, null));
                return;
            }

            AliveTO alive = NewServerData().GetSyncCommand<AliveTO>(UrlManager.GetServerContext() + UrlManager.URL_USER_SESSION);
            if (SuccessCheckProc(alive))
            {
                SetResult(MakeResult(GOExCode.SUCCESS, string.Empty, null));
            }
        }
    }
}
