/*
 * Runs the client's login and organization-sync sequence on a background worker. The public
 * command methods put their inputs into mParamMap under the F_ keys and start a numbered command,
 * and excuteCommand dispatches on mCommand. A login goes from the credential post through session
 * data, a paged SQLite sync of each company's org chart, favorites, push-token flags, the XMPP
 * connection, link menus, mobile and chat settings and per-company root nodes, and ends with the
 * news result. Each step calls the next directly, so the whole chain runs nested inside the first
 * call and shares removeCompaniesRevision and syncCompanyList. SQLite tasks report back through a
 * callback that the worker thread waits for on an AutoResetEvent.
 */
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Common.Sqlite;
using GroupOffice.Login.TransObject;
using GroupOffice.LinkMenu.TransObject;
using GroupOffice.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Security;
using System.Threading;
using System.Web;
using GroupOffice.Member.TransObject;
using GroupOffice.Organization.TransObject;
using GroupOffice.Organization.Data;
using GroupOffice.Organization.Model;
using GroupOffice.Properties;
using GroupOffice.Service;
using GroupOffice.Notice.TransObject;
using System.Windows;

namespace GroupOffice.Login.Worker
{
    /// <summary>
    /// Each private step reports its outcome with SetResult, or hands over to the next step once
    /// SuccessCheckProc accepts its result. Most steps return at once when isWorkerCancel is set,
    /// which cuts the rest of the chain.
    /// </summary>
    public class LoginWorker : ServerWorkerBase
    {
        //command
        private const int CMD_LOGIN = 10001;
        /// <summary>
        /// Command codes are stored by initCommand or initCommandSingleton and matched in
        /// excuteCommand. CMD_LOGIN_CONFIG and CMD_VERSION_CHECK both start at VersionCheck, which
        /// then branches on mCommand.
        /// </summary>
        private const int CMD_DELAY_LOGIN = 10002;
        private const int CMD_LOGIN_CONFIG = 10003;
        private const int CMD_VERSION_CHECK = 10004;
        private const int CMD_INIT_APP_ACCOUNT = 10005;
        private const int CMD_OTP_LOGIN = 10006;
        private const int CMD_SSO_LOGIN = 10010;
        private const int CMD_CHECK_CERT = 10007;
        private const int CMD_MEMBERSYNC = 10009;

        //param key
        private const string F_LOGINREQTO = "LOGINREQTO";
        /// <summary>
        /// Keys into mParamMap. The command methods write values under these keys, and the steps on
        /// the worker read them back, casting to the expected type.
        /// </summary>
        private const string F_SECUREPWD = "SECUREPWD";
        private const string F_OTPLOGINREQTO = "OTPLOGINREQTO";
        private const string F_SSOLOGINREQTO = "SSOLOGINREQTO";
        private const string F_DELAYSEC = "DELAYSEC";
        private const string F_CHECKCERTTO = "CHECKCERTTO";

        // 회사별 리비전 번호를 서버에 보낼 때, 로그인을 한 번에 보내지 못하도록 변수에 매핑해둠
        private List<CompanyConfigInfo> removeCompaniesRevision = new List<CompanyConfigInfo>();
        /// <summary>
        /// syncCompanyList is filled by SetSyncCompaniesInfo and read by SyncOrganizationChart and,
        /// by index, by MakeSiteRootOrg. The field above holds the stored revision entries of
        /// companies no longer in the session list, which SetCompaniesRevisionToConfigData collects
        /// and DeleteOrgCompanyData passes to SQLite for removal.
        /// </summary>
        private List<CompanyConfigInfo> syncCompanyList = new List<CompanyConfigInfo>();

        // 조직 타입
        private enum Organization
        {
            /// <summary>
            /// Tells SetRevisionNumber which of the three per-company revision values to write.
            /// </summary>
            DEPARTMENTS, USERS, RELATIONS
        }

        /// <summary>
        /// The password stays a SecureString in the map until LoginToServer turns it into plain
        /// text just before the request is posted.
        /// </summary>
        public void loginCommand(LoginReqTO lrto, SecureString securePassword)
        {
            this.mParamMap.Add(F_LOGINREQTO, lrto);
            this.mParamMap.Add(F_SECUREPWD, securePassword);
            initCommandSingleton(CMD_LOGIN, true);
        }

        /// <summary>
        /// The LoginReqTO is stored as well, so StartXmppService can later take the XMPP user name
        /// from lrto.username rather than from the saved user ID.
        /// </summary>
        public void otpLoginCommand(OTPLoginReqTO otprto, LoginReqTO lrto)
        {
            this.mParamMap.Add(F_OTPLOGINREQTO, otprto);
            this.mParamMap.Add(F_LOGINREQTO, lrto);
            initCommandSingleton(CMD_OTP_LOGIN, true);
        }

        /// <summary>
        /// Needs no parameters because SSOLoginToServer reads the key from the application's start
        /// arguments.
        /// </summary>
        public void ssoLoginCommand()
        {
            initCommandSingleton(CMD_SSO_LOGIN, true);
        }

        /// <summary>
        /// Uses the same keys as loginCommand, because Delay finishes by calling LoginToServer,
        /// which reads F_LOGINREQTO and F_SECUREPWD.
        /// </summary>
        public void delayLoginCommand(LoginReqTO lrto, SecureString securePassword, int delaySecon)
        {
            this.mParamMap.Add(F_LOGINREQTO, lrto);
            this.mParamMap.Add(F_SECUREPWD, securePassword);
            this.mParamMap.Add(F_DELAYSEC, delaySecon);
            initCommandSingleton(CMD_DELAY_LOGIN, true);
        }

        /// <summary>
        /// Runs VersionCheck, which continues into GetLoginConfig because mCommand is not
        /// CMD_VERSION_CHECK. The result comes from the config response unless an update is
        /// required.
        /// </summary>
        public void GetLoginConfigCommand()
        {
            initCommandSingleton(CMD_LOGIN_CONFIG, false);
        }

        /// <summary>
        /// Stops after the version check and reports the version response's own code and message.
        /// </summary>
        public void VersionCheckCommand()
        {
            initCommandSingleton(CMD_VERSION_CHECK, false);
        }

        /// <summary>
        /// The certificate request stays in the map and is passed to CheckCertToServer, which goes
        /// on to session data on success.
        /// </summary>
        public void CheckCertCommand(CheckCertReqTO certrto)
        {
            this.mParamMap.Add(F_CHECKCERTTO, certrto);
            initCommand(CMD_CHECK_CERT, true);
        }

        /// <summary>
        /// Clears local account data and reports SUCCESS without contacting the server.
        /// </summary>
        public void InitAppAccountInfoCommand()
        {
            initCommand(CMD_INIT_APP_ACCOUNT, false);
        }

        /// <summary>
        /// Re-syncs the organization chart without logging in again. GetApnsUsers ends this path
        /// instead of opening XMPP.
        /// </summary>
        public void MemberSyncCommand()
        {
            initCommand(CMD_MEMBERSYNC, true);
        }

        /// <summary>
        /// Runs on the BackgroundWorker's DoWork thread. An exception that escapes a step is only
        /// logged here, so no result is set for that run.
        /// </summary>
        protected override void excuteCommand(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                switch (mCommand)
                {
                    case CMD_LOGIN:
                        LoginToServer();
                        break;
                    case CMD_DELAY_LOGIN:
                        // Boxed int from delayLoginCommand. Delay reports a countdown and then
                        // calls LoginToServer.
                        Delay((int)this.mParamMap[F_DELAYSEC]);
                        break;
                    case CMD_LOGIN_CONFIG:
                        // A login-config request passes through the version check first. A
                        // required update ends it with ERR_C_UPDATE_REQ before the config is
                        // fetched.
                        VersionCheck();
                        break;
                    case CMD_VERSION_CHECK:
                        VersionCheck();
                        break;
                    case CMD_INIT_APP_ACCOUNT:
                        // false means no session fetch follows. The method sets SUCCESS once the
                        // local tables are dropped.
                        initAppAccountInfo(false);
                        break;
                    case CMD_OTP_LOGIN:
                        OTPLoginToServer();
                        break;
                    case CMD_SSO_LOGIN:
                        SSOLoginToServer();
                        break;
                    case CMD_CHECK_CERT:
                        CheckCertToServer((CheckCertReqTO)this.mParamMap[F_CHECKCERTTO]);
                        break;
                    case CMD_MEMBERSYNC:
                        // Order matters. The local tables and company configs are emptied first,
                        // the sync list is then built from whatever configs remain, and the chart
                        // is fetched again against that state.
                        initAppAccountInfo(false);
                        SetSyncCompaniesInfo();
                        SyncOrganizationChart();
                        break;
                }
            }
            catch (Exception err)
            {
                Logger.writeError("LoginWorker/excuteCommand Exception " + err.Message);
            }
        }

        /// <summary>
        /// Resets the favorite revision, the stored company configs and every local org table, and
        /// waits for the SQLite task's callback. With fromLogin true it continues to
        /// GetUserSessionData. Otherwise it reports SUCCESS. If SuccessCheckProc rejects the delete
        /// result, neither happens.
        /// </summary>
        private void initAppAccountInfo(bool fromLogin)
        {
            Logger.writeInfo("LoginWorker/initAppAccountInfo() fromLogin=" + fromLogin);

            // 즐겨찾기 조직도 리비전 초기화, 회사 목록 초기화
            ApplicationConfigData.GetConfig().SetFavoriteRevnum("");
            ApplicationConfigData.GetConfig().ClearCompanyConfigs();
            // The handler is attached before DeleteAllTable starts, so a completion that arrives
            // quickly still sets the event. WaitOne then blocks this worker thread until the
            // callback stores its result.
            AutoResetEvent waitHandle = new AutoResetEvent(false);
            object _object = null;
            var task = new OrganizationSqliteTask();
            task.delegateTaskComplete += (object obj) =>
            {
                _object = obj;
                waitHandle.Set();
            };
            task.DeleteAllTable();
            waitHandle.WaitOne();
            if (SuccessCheckProc(_object))
            {
                if (fromLogin)
                {
                    // 로컬 DB drop & create 체크 후 조직도 수신
                    GetUserSessionData();
                    return;
                }
                else
                {
                    SetResult(MakeResult(GOExCode.SUCCESS, string.Empty, null));
                }
            }
        }

        /// <summary>
        /// Counts down one second per loop and reports the remaining seconds as both progress value
        /// and user state. For sec = 3 it reports 3, 2 and 1, then logs in after about three
        /// seconds. sec of 0 or less logs in at once. Cancellation is checked before each second.
        /// </summary>
        private void Delay(int sec)
        {
            for (int i = sec; i > 0; i--)
            {
                if (isWorkerCancel) return;
                this.mBaseCommandWorker.ReportProgress(i, i);
                System.Threading.Thread.Sleep(1000);
            }
            LoginToServer();
        }

        /// <summary>
        /// First step of the version and login-config commands. It posts the device type and
        /// running version, and either reports an update requirement or continues according to
        /// mCommand.
        /// </summary>
        private void VersionCheck()
        {
            Logger.writeInfo("LoginWorker/VersionCheck()");
            if (isWorkerCancel) return;

            Object _object = null;
            VersionReqTO versionrto = new VersionReqTO();
            versionrto.deviceType = Define.DefineString.DeviceType;
            versionrto.version = ControlUtil.GetAppVersionString();

            try
            {
                ServerData xData = new ServerData();
                // The lang query parameter comes from LocaleUtil, so server messages in the
                // response match the login locale.
                _object = xData.GetSyncCommand<VersionTO>(UrlManager.GetServerContext() + UrlManager.URL_VERSION + "?lang=" + LocaleUtil.GetLocaleStringToLogin(), versionrto);
                Logger.writeInfo("LoginWorker/VersionCheck() _object=" + _object + ",mCommand=" + mCommand);
            }
            catch (Exception err)
            {
                // The exception is kept as the result so SuccessCheckProc judges network errors
                // and server error objects on the same path.
                _object = err;
                Logger.writeError("LoginWorker/VersionCheck Exception " + err.Message);
            }

            if (SuccessCheckProc(_object))
            {
                // An update requirement ends both commands here. The VersionTO payload goes with
                // the result so the caller can read the update details.
                if (isAppUpdate((VersionTO)_object))
                {
                    SetResult(MakeResult(GOExCode.ERR_C_UPDATE_REQ, string.Empty, _object));
                    return;
                }

                if (mCommand == CMD_VERSION_CHECK)
                {
                    SetResult(MakeResult(((VersionTO)_object).code, ((VersionTO)_object).message, _object));
                }
                else GetLoginConfig();
            }
        }

        /// <summary>
        /// Any version data in the response counts as an update. The only exception is urgent
        /// importance with a version equal to the running one. Example: data null gives false.
        /// Urgent importance with the same version gives false. Any other importance with the same
        /// version still gives true.
        /// </summary>
        private bool isAppUpdate(VersionTO param)
        {
            bool isRes = false;
            if (param.data != null)
            {
                isRes = true;
                if (param.data.importance.Equals(VersionTO.IMPORTANT_URGENT) && param.data.version.Equals(ControlUtil.GetAppVersionString()))
                {
                    isRes = false;
                }
            }
            return isRes;
        }

        private void GetLoginConfig()
        {
            Logger.writeInfo("LoginWorker/GetLoginConfig()");
            if (isWorkerCancel) return;

            Object _object = null;

            try
            {
                ServerData xData = new ServerData();
                // Stores the transport settings that LoginToServer applies later. Protocol "https"
                // in any case sets IsHttps, and scope "all" selects HttpsScope.ALL, otherwise
                // LOGIN. Example: protocol "HTTPS" with no scope gives IsHttps true and scope
                // LOGIN. A non-https protocol clears IsHttps and leaves HttpsScope as it was.
                _object = xData.GetSyncCommand<LoginConfigTO>(UrlManager.GetServerContext() + UrlManager.URL_LOGIN_CONFIG);
                LoginConfigTO _data = _object as LoginConfigTO;
                if (_data.data.protocol != null && _data.data.protocol.ToLower().Equals("https"))
                {
                    ApplicationCommonData.data.IsHttps = true;
                    if (_data.data.scope != null && _data.data.scope.ToLower().Equals("all"))
                    {
                        ApplicationCommonData.data.HttpsScope = HttpsScope.ALL;
                    }
                    else
                    {
                        ApplicationCommonData.data.HttpsScope = HttpsScope.LOGIN;
                    }
                }
                else
                {
                    ApplicationCommonData.data.IsHttps = false;
                }
            }
            catch (Exception err)
            {
                _object = err;
                Logger.writeError("LoginWorker/GetLoginConfig Exception " + err.Message);
            }

            // The login config response's own code and message become the command result.
            if (SuccessCheckProc(_object)) SetResult(MakeResult(((BaseTransObject)_object).code, ((BaseTransObject)_object).message, _object));
        }

        /// <summary>
        /// Posts the credentials and sorts the response into OTP redirect, certificate handling or
        /// a normal login. Every later step runs inside this try, so the finally below runs only
        /// after the whole chain, XMPP included, has finished, and exceptions from any of them land
        /// in these catch blocks.
        /// </summary>
        private void LoginToServer()
        {
            Logger.writeInfo("LoginWorker/LoginToServer()");
            if (isWorkerCancel) return;

            Object _object = null;
            LoginReqTO lrto = this.mParamMap[F_LOGINREQTO] as LoginReqTO;
            SecureString securePassword = this.mParamMap[F_SECUREPWD] as SecureString;

            try
            {
                lrto.IsQueryString = false;
                // The password exists as a plain string only on the request object, which the
                // finally block disposes of.
                lrto.password = StringUtil.convertUnSecureString(securePassword);
                ServerData xData = new ServerData();
                System.Console.WriteLine("LoginToServer id="+lrto.username + ", app_id=" + GroupOffice.Common.ApplicationConfigData.GetConfig().GetUserID());
                // SSL use comes from the earlier login config, and IgnoreSSL from common data.
                // Both are set on this ServerData before the post.
                xData.SetUseSSL(ApplicationCommonData.data.IsHttps);
                xData.SetGOKeep(false);
                xData.SetIgnoreSSL(ApplicationCommonData.data.IgnoreSSL);
                _object = xData.PostSyncCommand<LoginTO>(UrlManager.GetServerContext() + UrlManager.URL_LOGIN + "?lang=" + LocaleUtil.GetLocaleStringToLogin(), lrto);
                if (SuccessCheckProc(_object))
                {
                    // The XMPP domain and host are saved before the redirect and certificate
                    // checks, so they are set even when one of those branches returns early.
                    ApplicationCommonData.data.Xmpp.XmppDomain = ((LoginTO)_object).data.xmppDomain;
                    ApplicationCommonData.data.Xmpp.XmppHost = ((LoginTO)_object).data.xmppHost;

                    // An "/otpLogin" redirect ends this command with ERR_C_OTP and no payload. The
                    // OTP step then runs as its own command.
                    if (((LoginTO)_object).data.redirect != null && ((LoginTO)_object).data.redirect.Equals("/otpLogin"))
                    {
                        SetResult(MakeResult(GOExCode.ERR_C_OTP, string.Empty, null));
                        return;
                    }

                    // 인증서 적용
                    if (((LoginTO)_object).data.certType != null)
                    {
                        // "normal" returns ERR_C_CERT with the response attached. "expireRegist"
                        // and "regist" return ERR_C_CERT_REDIRECT with an expiry or no-certificate
                        // message. Any other certType falls through to a normal login.
                        if (((LoginTO)_object).data.certType.Equals("normal"))
                        {
                            SetResult(MakeResult(GOExCode.ERR_C_CERT, string.Empty, _object));
                            return;
                        }
                        else if (((LoginTO)_object).data.certType.Equals("expireRegist"))
                        {
                            SetResult(MakeResult(GOExCode.ERR_C_CERT_REDIRECT, Resources.MSG_CERT_EXPIRE, _object));
                            return;
                        }
                        else if (((LoginTO)_object).data.certType.Equals("regist"))
                        {
                            SetResult(MakeResult(GOExCode.ERR_C_CERT_REDIRECT, Resources.MSG_CERT_NONE, _object));
                            return;
                        }
                    }

                    // When a different account logs in than the one saved, for example saved
                    // "userA" and entered "userB", the local data is wiped before session data is
                    // fetched. Otherwise the existing local org data is kept and synced
                    // incrementally.
                    if (!StringUtil.strEqual(ApplicationConfigData.GetConfig().GetUserID(), lrto.username))
                    {
                        initAppAccountInfo(true);
                    }
                    else
                    {
                        GetUserSessionData();
                    }
                }
            }
            catch (GOException e)
            {
                Logger.writeError("LoginWorker/LoginToServer Exception " + e.Message);
                // Server-side GOException codes and messages reach the caller unchanged. Any other
                // exception becomes ERR_C_SYSTEM.
                SetResult(MakeResult(e.GoCode, e.GoMessage, null));
            }
            catch (Exception err)
            {
                Logger.writeError("LoginWorker/LoginToServer Exception " + err.Message);
                SetResult(MakeResult(GOExCode.ERR_C_SYSTEM, Resources.MSG_ERR_SYSTEM, null));
            }
            finally
            {
                // Runs after the whole nested chain. GC.Collect is requested on every exit, errors
                // included.
                lrto.Dispose();
                GC.Collect();
            }
        }

        /// <summary>
        /// The response code is read directly, without SuccessCheckProc. SUCCESS continues to
        /// session data, and any other code is reported with MSG_CERT_MISS and the server's code.
        /// </summary>
        private void CheckCertToServer(CheckCertReqTO certrto)
        {
            Logger.writeInfo("LoginWorker/CheckCertToServer()");
            if (isWorkerCancel) return;

            try
            {
                Object _object = null;
                certrto.IsQueryString = false;
                ServerData xData = new ServerData();
                _object = xData.PostSyncCommand<CheckCertTO>(UrlManager.GetServerContext() + UrlManager.URL_CHECK_CERT, certrto);
                CheckCertTO ccto = (CheckCertTO)_object;
                if (ccto.code.Equals(GOExCode.SUCCESS))
                {
                    GetUserSessionData();
                }
                else
                {
                    SetResult(MakeResult(ccto.code, Resources.MSG_CERT_MISS, null));
                }
            }
            catch (Exception err)
            {
                Logger.writeError("CheckCertToServer Exception " + err.Message);
                SetResult(MakeResult(GOExCode.ERR_C_SYSTEM, Resources.MSG_ERR_SYSTEM, null));
            }
        }

        private void SSOLoginToServer()
        {
            Logger.writeInfo("LoginWorker/SSOLoginToServer()");
            if (isWorkerCancel) return;

            // sso-key 검증 후 계정정보 가져오기.
            try
            {
                Object _object = null;
                ServerData xData = new ServerData();
                // The SSO key passed on the command line under "--sso-key" is sent as the authKey
                // query parameter, with no request body.
                string authKey = ApplicationCommonData.data.StartArgument.ArgumentDictionary["--sso-key"];
                _object = xData.PostSyncCommand<LoginTO>(UrlManager.GetServerContext() + UrlManager.URL_SSO_LOGIN+"?authKey="+authKey, null);
                // Any response that is not a successful LoginTO is given the SSO failure code, so
                // SuccessCheckProc reports ERR_C_SSO_FAIL. An object that is neither LoginTO nor
                // GOException fails the cast and is reported as ERR_C_SYSTEM by the catch.
                if (_object.GetType() != typeof(LoginTO) || !((LoginTO)_object).code.Equals(GOExCode.SUCCESS))
                {
                    Logger.writeInfo("LoginWorker/SSOLoginToServer() ERROR");
                    if (_object.GetType() == typeof(GOException))
                    {
                        ((GOException)_object).GoCode = GOExCode.ERR_C_SSO_FAIL;
                    }
                    else
                    {
                        ((LoginTO)_object).code = GOExCode.ERR_C_SSO_FAIL;
                    }
                }
                if (SuccessCheckProc(_object))
                {
                    // As in LoginToServer, the XMPP host data is taken from the login response
                    // before session data is requested.
                    ApplicationCommonData.data.Xmpp.XmppDomain = ((LoginTO)_object).data.xmppDomain;
                    ApplicationCommonData.data.Xmpp.XmppHost = ((LoginTO)_object).data.xmppHost;
                    GetUserSessionData();
                }
            }
            catch (Exception err)
            {
                Logger.writeError("LoginWorker/SSOLoginToServer Exception " + err.Message);
                SetResult(MakeResult(GOExCode.ERR_C_SYSTEM, Resources.MSG_ERR_SYSTEM, null));
            }
        }

        private void OTPLoginToServer()
        {
            Logger.writeInfo("LoginWorker/OTPLoginToServer()");
            if (isWorkerCancel) return;

            try
            {
                Object _object = null;
                ServerData xData = new ServerData();
                OTPLoginReqTO lrto = this.mParamMap[F_OTPLOGINREQTO] as OTPLoginReqTO;
                lrto.IsQueryString = false;
                _object = xData.PostSyncCommand<OTPLoginTO>(UrlManager.GetServerContext() + UrlManager.URL_OTP_LOGIN, lrto);
                // Same recoding as the SSO path. A failed or non-OTPLoginTO response is given
                // ERR_C_OTP_FAIL before SuccessCheckProc sees it.
                if (_object.GetType() != typeof(OTPLoginTO) || !((OTPLoginTO)_object).code.Equals(GOExCode.SUCCESS))
                {
                    if (_object.GetType() == typeof(GOException))
                    {
                        ((GOException)_object).GoCode = GOExCode.ERR_C_OTP_FAIL;
                    }
                    else
                    {
                        ((OTPLoginTO)_object).code = GOExCode.ERR_C_OTP_FAIL;
                    }
                }
                if (SuccessCheckProc(_object)) {
                    GetUserSessionData();
                }
            }
            catch (Exception err)
            {
                Logger.writeError("LoginWorker/OTPLoginToServer Exception " + err.Message);
                SetResult(MakeResult(GOExCode.ERR_C_SYSTEM, Resources.MSG_ERR_SYSTEM, null));
            }
        }

        /// <summary>
        /// Fills the current user, current company and group company list from the session
        /// response, then runs the revision setup, build config and sync-list steps in that order
        /// before syncing the org chart. The order matters because SetSyncCompaniesInfo reads the
        /// configs that SetCompaniesRevisionToConfigData has just written.
        /// </summary>
        private void GetUserSessionData()
        {
            Logger.writeInfo("LoginWorker/GetUserSessionData()");
            if (isWorkerCancel) return;

            ServerData xData = new ServerData();

            try
            {
                UserSessionTO usto = new UserSessionTO();
                usto = xData.GetSyncCommand<UserSessionTO>(UrlManager.GetServerContext() + UrlManager.URL_USER_SESSION);
                if (SuccessCheckProc(usto))
                {
                    ApplicationCommonData.data.My.UserId = usto.data.id;
                    ApplicationCommonData.data.My.UserName = usto.data.name;
                    ApplicationCommonData.data.My.LoginId = usto.data.loginId;

                    // sso인 경우 loginId 변경
                    if (ApplicationCommonData.data.functionPolicy.UseSSOLogin)
                    {
                        ApplicationConfigData.GetConfig().SetUserID(usto.data.loginId);
                    }

                    ApplicationCommonData.data.My.RepId = usto.data.repId;
                    ApplicationCommonData.data.CurruntCompany.CompanyName = usto.data.companyName;
                    ApplicationCommonData.data.CurruntCompany.CompanyId = usto.data.companyId;

                    // The company table is rebuilt from this response alone. Companies the server
                    // no longer lists drop out here, and their stored revisions are collected in
                    // the next steps.
                    ApplicationCommonData.data.GroupCompany.clearCompanies();

                    // Companies are numbered in the order the server lists them, starting at 1.
                    // Three companies get sortOrder 1, 2 and 3.
                    int sortOrder = 1;
                    string repId = usto.data.repId;
                    foreach (SessionCompanies company in usto.data.companies)
                    {
                        // The company entry whose userId equals the representative ID supplies
                        // RepUserLoginId. If several match, the last one wins.
                        if (company.userId != null && company.userId.Equals(repId))
                        {
                            ApplicationCommonData.data.RepUserLoginId = company.userLoginId;
                        }
                        // The object returned for this id is filled in place, so later lookups by
                        // company id see these values.
                        var sessionCompanyInfo = ApplicationCommonData.data.GroupCompany.GetCompanyInfo(company.id);
                        sessionCompanyInfo.CompanyId = company.id;
                        sessionCompanyInfo.CompanyName = company.companyName;
                        // With a single company the site URL is the WAS host in use rather than
                        // the per-company siteUrl from the response.
                        if (usto.data.companies.Count == 1)
                            sessionCompanyInfo.SiteUrl = ApplicationCommonData.data.WasHost;
                        else
                            sessionCompanyInfo.SiteUrl = company.siteUrl;
                        sessionCompanyInfo.UserId = company.userId;
                        sessionCompanyInfo.UserLoginId = company.userLoginId;
                        // Only the text "true", in any letter case, maps to true. Any other value
                        // maps to false. A null string throws inside ToLower and ends in the
                        // ERR_C_SYSTEM catch below.
                        sessionCompanyInfo.UserUseOrg = System.Convert.ToBoolean(company.userUseOrg.ToLower().Equals("true") ? 1 : 0);
                        sessionCompanyInfo.UserPcMessengerAccessible = System.Convert.ToBoolean(company.userPcMessengerAccessible.ToLower().Equals("true") ? 1 : 0);
                        sessionCompanyInfo.GroupDepth = company.groupDepth;
                        sessionCompanyInfo.sortOrder = sortOrder;

                        sortOrder++;
                    }
                    SetCompaniesRevisionToConfigData();
                    initCompanyBuildConfig();
                    SetSyncCompaniesInfo();
                    Logger.writeInfo("LoginWorker/usersession :: server:: success ");
                    SyncOrganizationChart();
                }
            }
            catch (Exception err)
            {
                Logger.writeInfo("LoginWorker/usersession :: server:: exception " + err.Message);
                Logger.writeError("GetUserSessionData Exception " + err.Message + " StackTrace " + err.StackTrace);
                SetResult(MakeResult(GOExCode.ERR_C_SYSTEM, Resources.MSG_ERR_SYSTEM, null));
            } 
        }

        /// <summary>
        /// Applies the default build configuration for each company in the rebuilt group company
        /// table.
        /// </summary>
        private void initCompanyBuildConfig()
        {
            // 회사 별 BuildConfig type 초기화
            foreach (DictionaryEntry item in ApplicationCommonData.data.GroupCompany.GetCompaniesHashtable())
            {
                CompanyInfo companyInfo = (CompanyInfo)item.Value;
                BuildConfigExcutor.InitCompanyDefaultConfig(companyInfo.CompanyId);
            }
        }

        /// <summary> 바로가기 최초 리비전 세팅 </summary>
        private void SetCompaniesRevisionToConfigData()
        {
            // Matched entries are removed from this list as the loop goes, so what is left
            // afterwards belongs to companies with no accessible entry in the new session.
            List<CompanyConfigInfo> revisions = ApplicationConfigData.GetConfig().GetCompanyConfigs();
            List<CompanyConfigInfo> resultChoice = new List<CompanyConfigInfo>();
            CompanyConfigInfo revisionItem;

            // 로컬에 저장된 회사별 리비전 번호와, 서버로 받은 회사 리스트 수를 비교해서 데이터를 초기화
            foreach (DictionaryEntry item in ApplicationCommonData.data.GroupCompany.GetCompaniesHashtable())
            {
                CompanyInfo ci = (CompanyInfo)item.Value;

                // 설치가 안 된 회사의 경우 리비전을 세팅하지 않음
                if (ci.UserPcMessengerAccessible == false)
                    continue;
                var companyRevision = GetCompanyRevision(revisions, ci.CompanyId);
                // Example: stored A, B and C, server lists accessible A, B and D. The result is A
                // and B with their saved revisions plus a new empty entry for D, and C is moved to
                // removeCompaniesRevision.
                if (companyRevision == null)
                {
                    // A new entry starts without revision numbers, so the sync steps send an empty
                    // rdate and perform a full first load for that company.
                    revisionItem = new CompanyConfigInfo();
                    revisionItem.CompanyId = ci.CompanyId;

                    resultChoice.Add(revisionItem);
                }
                else
                {
                    resultChoice.Add(companyRevision);
                    revisions.Remove(companyRevision);
                }
            }

            removeCompaniesRevision.Clear();
            // 회사 리스트에서 사라진 회사의 리비전 정보를 따로 보관함
            if (revisions != null)
            {
                foreach(CompanyConfigInfo item in revisions)
                {
                    removeCompaniesRevision.Add(item);
                }
            }

            // The stored company configs now hold only accessible companies from this session.
            ApplicationConfigData.GetConfig().SetCompanyConfigs(resultChoice);
        }

        /// <summary>
        /// Linear scan that returns the last entry with a matching CompanyId, or null when none
        /// matches or the list is null.
        /// </summary>
        private CompanyConfigInfo GetCompanyRevision(List<CompanyConfigInfo> revisions, String companyId)
        {
            if (revisions == null)
                return null;

            CompanyConfigInfo rtn = null;
            foreach (CompanyConfigInfo item in revisions)
            {
                if (item.CompanyId.Equals(companyId))
                {
                    rtn = item;
                }
            }
            return rtn;
        }

        /// <summary>
        /// Main에서 조직도 생성 전 DB에서 회사 정보 기준을 맞추기 위해 우선 로컬에 저장된 Company 정보로 세팅
        /// </summary>
        private void SetSyncCompaniesInfo()
        {
            // 멀티 회사일 경우 로컬에 저장된 Company Revision 정보로 세팅
            if (ApplicationCommonData.data.GroupCompany.GetAllCompaniesCount() > 1)
            {
                // With several companies, every stored config entry joins the sync list. After
                // SetCompaniesRevisionToConfigData this means every accessible company.
                List<CompanyConfigInfo> revisions = ApplicationConfigData.GetConfig().GetCompanyConfigs();

                foreach (CompanyConfigInfo item in revisions)
                {
                    syncCompanyList.Add(item);
                }
            }
            else
            {
                // With one company the current company is synced under a fresh entry carrying the
                // saved revision numbers of that company's config.
                CompanyConfigInfo item = new CompanyConfigInfo();
                item.CompanyId = ApplicationCommonData.data.CurruntCompany.CompanyId;

                CompanyConfigInfo savedItem = ApplicationConfigData.GetConfig().GetCompanyConfig(ApplicationCommonData.data.CurruntCompany.CompanyId);
                item.OrgDeptsRevNum = savedItem.OrgDeptsRevNum;
                item.OrgRelationRevNum = savedItem.OrgRelationRevNum;
                item.OrgUsersRevNum = savedItem.OrgUsersRevNum;

                syncCompanyList.Add(item);
            }
        }

        /// <summary>
        /// For each company, in order: departments in pages of 1000, users in pages of 5000,
        /// relations only when isChangeRelation finds a change, then position codes and profile
        /// visibility. Cancellation stops before the next company and skips DeleteOrgCompanyData
        /// and the rest of the chain.
        /// </summary>
        private void SyncOrganizationChart()
        {
            this.mBaseCommandWorker.ReportProgress(0, Resources.LAB_LOGIN_SYNC);

            foreach (CompanyConfigInfo item in syncCompanyList)
            {
                if(isWorkerCancel)
                {
                    break;
                }
                // 서버에서 로컬에 저장된 리비전 이후의 조직도 데이터를 요청 및 DB 싱크
                SyncOrgDepartments(0, 1000, item);
                SyncOrgUsers(0, 5000, item);

                // 조직 관계 데이터도 비교 하도록 변경
                if (this.isChangeRelation(item))
                {
                    // A full relation reload runs only when the check query returns data after the
                    // stored relation revision.
                    SyncOrgRelation(0, item);
                }

                // 직위 코드 싱크
                SyncOrgPositionsALL(item.CompanyId);

                setProfileVisibleItems(item.CompanyId);

                Logger.writeInfo("LoginWorker/SyncOrganizationChart Sync Organization Finish companyId=" + item.CompanyId);
            }
            if(isWorkerCancel)
            {
                return;
            }

            // Continues the chain. Local data for dropped companies is removed, and favorites and
            // the later steps follow.
            DeleteOrgCompanyData();
        }

        /// <summary>
        /// 조직(부서) 조직도 싱크
        /// </summary>
        private void SyncOrgDepartments(int page, int offset, CompanyConfigInfo companyConfigInfo)
        {
            if (isWorkerCancel)
            {
                return;
            }

            // Requests changes after the stored department revision. An empty rdate means a first
            // or full load, where each row gets the server date as createdAt and page 0 first
            // clears the company's department table. The revision is saved only on the last page,
            // so an interrupted sync starts again from the old revision.
            Object _object = null;
            bool lastPage = true;
            try
            {
                DepartmentReqTO dto = new DepartmentReqTO();
                dto.companyId = companyConfigInfo.CompanyId;
                dto.page = page.ToString();
                dto.offset = offset.ToString();

                //Excute Command
                dto.rdate = HttpUtility.UrlEncode(ApplicationConfigData.GetConfig().GetCompanyConfig(companyConfigInfo.CompanyId).OrgDeptsRevNum); //yyyyMMddHHmmssSSS ex)AOAAB20120816172355000
                ServerData xData = new ServerData();
                _object = xData.GetSyncCommand<DepartmentTO>(UrlManager.GetServerContext() + UrlManager.URL_DEPARTMENT, dto);
                DepartmentTO dt = _object as DepartmentTO;

                // An empty page returns from inside the try. No revision is written, and the
                // recursion at the end is skipped.
                if (dt.data.Count == 0)
                    return;

                lastPage = Convert.ToBoolean(dt.page.lastPage);
                AutoResetEvent waitHandle = new AutoResetEvent(false);
                // From here on, _object holds the SQLite callback result, which the
                // SuccessCheckProc check at the end judges.
                _object = null;
                OrganizationSqliteTask task = new OrganizationSqliteTask();

                if (string.IsNullOrEmpty(dto.rdate))
                {
                    foreach (DepartmentData item in dt.data)
                    {
                        item.createdAt = dt.date;
                    }

                    // Only the first page of a full load clears the table. Later pages add to what
                    // page 0 wrote.
                    if (page == 0)
                    {
                        task.delegateTaskComplete += (object obj) =>
                        {
                            _object = obj;
                            waitHandle.Set();
                        };
                        task.DeleteDeptTable(companyConfigInfo.CompanyId);
                        waitHandle.WaitOne();
                    }
                }

                // Another handler on the same task and event. The AutoResetEvent went back to
                // unsignaled after the previous WaitOne, so this wait blocks until SyncDepartment
                // reports.
                task.delegateTaskComplete += (object obj) =>
                {
                    _object = obj;
                    waitHandle.Set();
                };
                task.SyncDepartment(dt.data, companyConfigInfo.CompanyId);
                waitHandle.WaitOne();

                if (lastPage)
                {
                    SetRevisionNumber(companyConfigInfo.CompanyId, lastPage, dt.date, Organization.DEPARTMENTS);
                }
            }
            catch (Exception e)
            {
                Logger.writeError("LoginWorker/SyncOrgDepartments :: Exception :: " + e.Message + " " + e.StackTrace);
                _object = e;
            }

            // Fetches the next page recursively. Example: 2500 departments with offset 1000 run
            // pages 0, 1 and 2, and the revision is saved when the server marks page 2 as last. A
            // failed page stops the recursion.
            if (SuccessCheckProc(_object) && lastPage == false)
            {
                SyncOrgDepartments(++page, offset, companyConfigInfo);
            }
        }

        /// <summary>
        /// 조직(유저) 조직도 싱크
        /// </summary>
        private void SyncOrgUsers(int page, int offset, CompanyConfigInfo companyConfigInfo)
        {
            if (isWorkerCancel)
            {
                return;
            }

            Object _object = null;
            bool lastPage = true;
            try
            {
                // Same paging scheme as departments, against the users endpoint, the user revision
                // and the member table.
                UsersReqTO urto = new UsersReqTO();
                urto.companyId = companyConfigInfo.CompanyId;

                //Excute Command
                urto.rdate = HttpUtility.UrlEncode(ApplicationConfigData.GetConfig().GetCompanyConfig(companyConfigInfo.CompanyId).OrgUsersRevNum); //yyyyMMddHHmmssSSS ex)AOAAB20120816172355000
                urto.page = page.ToString();
                urto.offset = offset.ToString();
                ServerData xData = new ServerData();
                _object = xData.GetSyncCommand<UsersTO>(UrlManager.GetServerContext() + UrlManager.URL_USERS, urto);
                UsersTO ut = _object as UsersTO;

                if (ut.data.Count == 0)
                    return;
                
                // lastPage is read before any write, so a failure in SyncUsers below still leaves
                // the revision untouched.
                lastPage = Convert.ToBoolean(ut.page.lastPage);
                AutoResetEvent waitHandle = new AutoResetEvent(false);
                _object = null;
                OrganizationSqliteTask task = new OrganizationSqliteTask();

                if (string.IsNullOrEmpty(urto.rdate) && ut.data.Count > 0)
                {
                    foreach (UsersData item in ut.data)
                    {
                        item.createdAt = ut.date;
                    }

                    if (page == 0)
                    {
                        task.delegateTaskComplete += (object obj) =>
                        {
                            _object = obj;
                            waitHandle.Set();
                        };
                        // Only a full load, with no stored user revision, on page 0 clears the
                        // company's member table before inserting.
                        task.DeleteMemberTable(companyConfigInfo.CompanyId);
                        waitHandle.WaitOne();
                    }
                }

                task.delegateTaskComplete += (object obj) =>
                {
                    _object = obj;
                    waitHandle.Set();
                };
                task.SyncUsers(ut.data, companyConfigInfo.CompanyId);
                waitHandle.WaitOne();

                if (lastPage)
                {
                    // The user revision moves to the server's response date only after the last
                    // page is stored.
                    SetRevisionNumber(companyConfigInfo.CompanyId, lastPage, ut.date, Organization.USERS);
                }
            }
            catch (Exception e)
            {
                Logger.writeError("LoginWorker/SyncOrgUsers :: Exception :: " + e.Message + " " + e.StackTrace);
                _object = e;
            }

            // Each further page is a recursive call, so the call depth grows by one for every 5000
            // users.
            if (SuccessCheckProc(_object) && lastPage == false)
            {
                SyncOrgUsers(++page, offset, companyConfigInfo);
            }
        }

        // 관계테이블 루트의 변경만 체크
        private bool isChangeRelation(CompanyConfigInfo companyConfigInfo)
        {
            // Asks for a single relation row, page 0 with offset 1, after the relation revision on
            // the sync-list entry. Any returned row counts as a change. A failed request returns
            // false, so no relation sync runs.
            Object _object = null;
            RelationReqTO trto = new RelationReqTO();
            trto.companyId = companyConfigInfo.CompanyId;
            trto.rdate = HttpUtility.UrlEncode(companyConfigInfo.OrgRelationRevNum);
            trto.page = "0";
            trto.offset = "1";

            try
            {
                ServerData sData = new ServerData();
                _object = sData.GetSyncCommand<RelationTO>(UrlManager.GetServerContext() + UrlManager.URL_RELATION_ORG, trto);
            }
            catch (Exception e)
            {
                Logger.writeError("LoginWorker/isChangeRelation :: Exception :: " + e.Message + " " + e.StackTrace);
                _object = e;
            }

            if (SuccessCheckProc(_object))
            {
                RelationTO t = _object as RelationTO;
                if (t.data != null && t.data.Count > 0)
                    return true;
            }

            return false;
        }

        // 조직 관계 수신분만 찾기
        private void SyncOrgRelation(int page, CompanyConfigInfo companyConfigInfo)
        {
            // A full reload of the company's relations. rdate is sent empty, page 0 clears the
            // relation table, and every page is written in turn. This method has no try around the
            // post-fetch part, so an exception there propagates to the caller chain.
            if (isWorkerCancel)
            {
                return;
            }

            Object _object = null;
            string companyId = companyConfigInfo.CompanyId;

            RelationReqTO trto = new RelationReqTO();
            trto.companyId = companyId;
            trto.rdate = "";
            trto.page = page.ToString();
            trto.offset = "1000"; //리비전 업데이트가 오래 걸리면 곧바로 페이지에러 발생하므로 1000으로 설정

            try
            {
                ServerData sData = new ServerData();
                _object = sData.GetSyncCommand<RelationTO>(UrlManager.GetServerContext() + UrlManager.URL_RELATION_ORG, trto);
            }
            catch (Exception e)
            {
                Logger.writeError("LoginWorker/SyncOrgRelation :: Exception :: " + e.Message + " " + e.StackTrace);
                _object = e;
            }

            if (SuccessCheckProc(_object))
            {
                RelationTO rto = _object as RelationTO;

                // 부서 주관하는 기본정렬순서 설정
                SetOrderConfig(rto.extParameter, companyId);

                foreach (RelationData item in rto.data)
                {
                    // 루트의 정렬 플래그가 세팅 여부에 따라 꺼지거나 켜짐
                    if (Convert.ToBoolean(item.root) && Convert.ToBoolean(item.sortFlag)) {
                        // The company sort flag is only ever set to "1" here, when a root relation
                        // carries sortFlag.
                        ApplicationConfigData.GetConfig().SetCompanySortFlag(companyId, "1");
                    }

                    foreach (DeptsData dep in item.depts)
                    {
                        // Departments and members of each relation are stamped with the server
                        // date of this response before they are stored.
                        dep.createdAt = rto.date;
                    }

                    foreach (DeptMembersData dm in item.deptMembers)
                    {
                        dm.createdAt = rto.date;
                    }
                }

                bool lastPage = Convert.ToBoolean(rto.page.lastPage);
                AutoResetEvent waitHandle = new AutoResetEvent(false);
                _object = null;
                OrganizationSqliteTask task = new OrganizationSqliteTask();

                if (page == 0)
                {
                    task.delegateTaskComplete += (object obj) =>
                    {
                        _object = obj;
                        waitHandle.Set();
                    };
                    task.DeleteRelationTable(companyConfigInfo.CompanyId);
                    waitHandle.WaitOne();
                }

                task.delegateTaskComplete += (object obj) =>
                {
                    _object = obj;
                    waitHandle.Set();
                };
                task.SyncRelation(rto.data, companyId);
                waitHandle.WaitOne();

                // The next page is requested here without a SuccessCheckProc check on the SQLite
                // result. The relation revision is written once the last page has been stored.
                if (lastPage == false)
                {
                    SyncOrgRelation(++page, companyConfigInfo);
                }
                else
                {
                    SetRevisionNumber(companyId, lastPage, rto.date, Organization.RELATIONS);
                }
            }
        }

        /// <summary>
        /// Joins the server's orderItems with ", ". For example ["OrgU", "G"] is stored as "OrgU,
        /// G", and the department order config is switched on. A null orderItems switches it off.
        /// An empty list switches it on with an empty string.
        /// </summary>
        private void SetOrderConfig(ExtParameter param, String companyId)
        {
            if (isWorkerCancel)
            {
                return;
            }

            //원본)extParameter": {"orderItems": ["OrgU", "G"],
            if (param.orderItems != null)
            {
                string itemStr = string.Empty;
                foreach (string item in param.orderItems)
                {
                    // An empty-string check, not a first-item flag, decides whether a separator is
                    // needed, so an empty first item adds no leading ", ".
                    if (itemStr == string.Empty)
                    {
                        itemStr = item;
                    }
                    else
                    {
                        itemStr += ", " + item;
                    }
                }

                ApplicationConfigData.GetConfig().SetCompanyDeptOrderConfigUse(companyId, true);
                ApplicationConfigData.GetConfig().SetCompanyDeptOrderConfigByString(companyId, itemStr);
            }
            else
            {
                ApplicationConfigData.GetConfig().SetCompanyDeptOrderConfigUse(companyId, false);
            }
        }

        private void SetRevisionNumber(string companyId, bool isLastPage, string date, Organization type)
        {
            // Callers already pass true only on the last page. This guard keeps a partial sync
            // from moving the revision forward.
            if (!isLastPage) return;

            if (type == Organization.DEPARTMENTS)
            {
                ApplicationConfigData.GetConfig().SetCompanyDeptRevision(companyId, date);
            }
            else if (type == Organization.USERS)
            {
                ApplicationConfigData.GetConfig().SetCompanyUserRevision(companyId, date);
            }
            else if (type == Organization.RELATIONS)
            {
                ApplicationConfigData.GetConfig().SetCompanyRelationRevision(companyId, date);
            }
        }

        /// <summary> 해당 회사의 직위코드 리스트 DB 싱크 </summary>
        private void SyncOrgPositionsALL(string companyId)
        {
            // Fetches the company's position codes with companyId as a query string and hands them
            // to SQLite. The SuccessCheckProc result is ignored, so SyncOrganizationChart goes on
            // to the next step either way.
            if (isWorkerCancel)
            {
                return;
            }

            Object _object = null;

            try
            {
                //Excute Command
                ServerData xData = new ServerData();
                string companyIdParam = "companyId=" + companyId;
                _object = xData.GetSyncCommand<DomainCodesTO>(UrlManager.GetServerContext() + UrlManager.URL_POSITION_LIST, companyIdParam);
                DomainCodesTO dct = _object as DomainCodesTO;

                //Response Body
                AutoResetEvent waitHandle = new AutoResetEvent(false);
                _object = null;
                OrganizationSqliteTask task = new OrganizationSqliteTask();
                task.delegateTaskComplete += (object obj) =>
                {
                    _object = obj;
                    waitHandle.Set();
                };
                task.SyncDomainCodes(dct.data, companyId);
                waitHandle.WaitOne();
            }
            catch (Exception e)
            {
                Logger.writeError("LoginWorker/SyncOrgPositionsALL :: Exception :: " + e.Message + " " + e.StackTrace);
                _object = e;
            }

            SuccessCheckProc(_object);
        }

        /// <summary>
        /// Stores the server's profile visibility policy on the company's info object. After a
        /// successful fetch, a non-empty cached ProfileVisibleItems string in the company config is
        /// passed back to SetCompanyProfileVisibleItems. An empty cache returns without a change.
        /// </summary>
        private void setProfileVisibleItems(string companyId)
        {
            if (isWorkerCancel)
            {
                return;
            }

            Object _object = null;

            try
            {
                ServerData xData = new ServerData();

                string companyIdParam = "companyId=" + companyId;
            
                // 서버로 부터 프로필 공개 설정을 받아옴.
                _object = xData.GetSyncCommand<ProfileVisibleItemsTO>(UrlManager.GetServerContext() + UrlManager.URL_PROFILE_VISIBLE_ITEMS, companyIdParam);
                ProfileVisibleItemsTO data = _object as ProfileVisibleItemsTO;
                // GetCompanyInfo is called with an id from syncCompanyList, so the policy lands on
                // the entry that GetUserSessionData filled for that company.
                ApplicationCommonData.data.GroupCompany.GetCompanyInfo(companyId).profileVisiblePolicy.allowed = Convert.ToBoolean(data.data.allowed);
                ApplicationCommonData.data.GroupCompany.GetCompanyInfo(companyId).profileVisiblePolicy.visibleProfileItems = data.data.visibleProfileItems;
            }
            catch (Exception e)
            {
                Logger.writeError("LoginWorker/setProfileVisibleItems :: Exception :: " + e.Message + " " + e.StackTrace);
                _object = e;
            }

            // 로컬에 캐시 되어있는 설정이 있는지 확인.
            if (SuccessCheckProc(_object))
            {
                string profile = ApplicationConfigData.GetConfig().GetCompanyConfig(companyId).ProfileVisibleItems;
                if (string.IsNullOrEmpty(profile)) return;

                // 로컬에 저장된 값으로 표시 될 필드를 강제 변경함.
                ApplicationConfigData.GetConfig().SetCompanyProfileVisibleItems(companyId, profile);
            }
        }

        /// <summary>
        /// Removes local org data of the companies collected in removeCompaniesRevision. An empty
        /// list is passed as is. Success continues to the favorites step.
        /// </summary>
        private void DeleteOrgCompanyData()
        {
            if (isWorkerCancel)
            {
                return;
            }

            Object _object = null;

            try
            {
                AutoResetEvent waitHandle = new AutoResetEvent(false);
                OrganizationSqliteTask task = new OrganizationSqliteTask();
                task.delegateTaskComplete += (object obj) =>
                {
                    _object = obj;
                    waitHandle.Set();
                };
                task.DeleteExistOrgCompanyData(removeCompaniesRevision);
                waitHandle.WaitOne();
            }
            catch (Exception e)
            {
                Logger.writeError("LoginWorker/DeleteOrgCompanyData :: Exception :: " + e.Message + " " + e.StackTrace);
                _object = e;
            }

            if (SuccessCheckProc(_object))
            {
                GetFavoriteUser();
            }
        }

        /// <summary>
        /// Favorites are fetched only after the org sync and company cleanup, then passed to
        /// InsertFavoriteUser.
        /// </summary>
        private void GetFavoriteUser()
        {
            Logger.writeInfo("LoginWorker/GetFavoriteUser()");
            if (isWorkerCancel) return;

            Object _object;
            try
            {
                ServerData xData = new ServerData();
                GetFavoriteReqTO gfrto = new GetFavoriteReqTO();
                _object = xData.GetSyncCommand<GetFavoriteUserTO>(UrlManager.GetServerContext() + UrlManager.URL_USER_FAVORITE, gfrto);
            }
            catch (Exception e)
            {
                _object = e;
                Logger.writeError("LoginWorker/GetFavoriteUser Exception " + e.Message);
            }

            if (SuccessCheckProc(_object))
            {
                GetFavoriteUserTO gfrto = _object as GetFavoriteUserTO;
                InsertFavoriteUser(gfrto.data);
            }
        }

        /// <summary>
        /// Stores the favorites in SQLite and waits for completion. On success it continues to
        /// GetUsersInfoMap.
        /// </summary>
        private void InsertFavoriteUser(List<FavoriteUserData> data)
        {
            Logger.writeInfo("LoginWorker/InsertFavoriteUser()");
            if (isWorkerCancel) return;

            AutoResetEvent waitHandle = new AutoResetEvent(false);
            object _object = null;
            OrganizationSqliteTask task = new OrganizationSqliteTask();
            task.delegateTaskComplete += (object obj) =>
            {
                _object = obj;
                waitHandle.Set();
            };
            task.InsertFavorite(data);
            waitHandle.WaitOne();

            if (SuccessCheckProc(_object))
            {
                GetUsersInfoMap();
            }
        }

        /// <summary>
        /// Runs the SQLite GetUserInfoMap task before GetApnsUsers, which looks users up in
        /// UsersInfoMap.Instance().
        /// </summary>
        private void GetUsersInfoMap()
        {
            Logger.writeInfo("LoginWorker/GetUsersInfoMap()");
            if (isWorkerCancel) return;

            AutoResetEvent waitHandle = new AutoResetEvent(false);
            object _object = null;
            OrganizationSqliteTask task = new OrganizationSqliteTask();
            task.delegateTaskComplete += (object obj) =>
            {
                _object = obj;
                waitHandle.Set();
            };
            task.GetUserInfoMap();
            waitHandle.WaitOne();

            if (SuccessCheckProc(_object))
            {
                GetApnsUsers();
            }
        }

        /// <summary>
        /// Marks users that have push tokens. Each returned id found in the map flags every user
        /// sharing its RepId. Example: the server returns u1, and u1 and u2 both have RepId R, so
        /// both get ApnsFlag. Ids not in the map are skipped. Errors are only logged, and the chain
        /// goes on.
        /// </summary>
        private void GetApnsUsers()
        {
            Logger.writeInfo("LoginWorker/GetApnsUsers()");
            if (isWorkerCancel) return;

            ApnsUsersTO _object = null;

            try
            {
                ServerData xData = new ServerData();
                _object = xData.GetSyncCommand<ApnsUsersTO>(UrlManager.GetServerContext() + UrlManager.URL_APNS_TOKENS, null);
                ApnsUsersTO data = _object;

                if (data.code.Equals(GOExCode.SUCCESS))
                {   
                    foreach (string item in data.data)
                    {
                        UserInfoModel uim = (UserInfoModel)UsersInfoMap.Instance().usersInfoMap[item];
                        if (uim != null)
                        {
                            string repId = uim.RepId;
                            foreach (DictionaryEntry ue in UsersInfoMap.Instance().usersInfoMap)
                            {
                                UserInfoModel ui = (UserInfoModel)ue.Value;
                                if (repId.Equals(ui.RepId))
                                    ui.ApnsFlag = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.writeInfo("LoginWorker/GetApnsUsers :: server :: Exception " + e.Message);
            }

            // A member sync ends here, building the site roots and reporting the push-token
            // response, or ERR_C_SYSTEM when no response arrived. A login goes on to the XMPP
            // connection.
            if (mCommand == CMD_MEMBERSYNC)
            {
                MakeSiteRootOrg(0);
                SetResult(_object == null ? MakeResult(GOExCode.ERR_C_SYSTEM, Resources.MSG_ERR_SYSTEM, null) : MakeResult(_object.code, _object.message, _object));
            }
            else
            {
                StartXmppService();
            }
        }

        /// <summary>
        /// XMPP 서비스를 시작함.
        /// </summary>
        public void StartXmppService()
        {
            // Opens the XMPP connection for the login user and blocks until the service reports a
            // result. StartSession or ALEADY continue to the link menus. Any other result destroys
            // the service and reports ERR_X_UNAUTH.
            Logger.writeInfo("LoginWorker/StartXmppService()");
            if (isWorkerCancel) return;

            this.mBaseCommandWorker.ReportProgress(0, Resources.LAB_LOGIN_XMPP_CONNETING);

            AutoResetEvent waitHandle = new AutoResetEvent(false);
            XmppConnectionResult _object = XmppConnectionResult.None;

            LoginReqTO lrto = this.mParamMap[F_LOGINREQTO] as LoginReqTO;

            try
            {
                // Paths that stored a LoginReqTO, such as password and OTP logins, use its
                // username. The SSO and member-sync paths fall back to the saved user ID.
                string id = "";
                if(lrto == null)
                {
                    id = ApplicationConfigData.GetConfig().GetUserID();
                }
                else
                {
                    id = lrto.username;
                }
                // The service comes from the running WPF App instance, keyed by the user ID chosen
                // above.
                App app = (System.Windows.Application.Current) as App;
                XmppService xmppService = app.GetXmppService(id);

                xmppService.OnXmppConnectionResult += (XmppConnectionResult xcr) =>
                {
                    _object = xcr;
                    waitHandle.Set();
                };

                //여기서 로그인이 되고 뒤의 명령어가 실행 되는데 Xmpp 서버에 가서 다시 되돌아 오는 부분을 기다리지 않게 함..
                xmppService.open();
                // No timeout is passed, so this thread waits until OnXmppConnectionResult fires.
                waitHandle.WaitOne();
                xmppService.ClearConnectionDelegate();

                if (_object == XmppConnectionResult.StartSession || _object == XmppConnectionResult.ALEADY)
                {
                    GetLinkMenus();
                }
                else
                {
                    app.DestroyXmppService();
                    SetResult(MakeResult(GOExCode.ERR_X_UNAUTH, Resources.MSG_XMPP_AUTH_ERR, null));
                }
            }
            catch (Exception err)
            {
                Logger.writeError("StartXmppService Exception " + err.Message);
                SetResult(MakeResult(GOExCode.ERR_X_UNAUTH, Resources.MSG_XMPP_AUTH_ERR, null));
            }
            finally
            {
                if(lrto != null)
                {
                    // The same request object is disposed again by LoginToServer's finally when
                    // the chain unwinds on a password login.
                    lrto.Dispose();
                }
                GC.Collect();
            }
        }       

        /// <summary>
        /// Loads the link menus into a fresh LinkMenuModel on success. On failure it keeps or
        /// creates a model and marks it shown and failed. Either way it continues to
        /// GetMobileBaseConfig unless cancelled.
        /// </summary>
        private void GetLinkMenus()
        {
            Logger.writeInfo("LoginWorker/GetLinkMenus()");
            if (isWorkerCancel) return;

            Object _object = null;
            try
            {
                ServerData xData = new ServerData();
                _object = xData.GetSyncCommand<LinkMenuTO>(UrlManager.GetServerContext() + UrlManager.URL_MESSENGER_LINKS, null);
            }
            catch (Exception e)
            {
                _object = e;
                Logger.writeError("LoginWorker/GetLinkMenus Exception " + e.Message);
            }

            if (SuccessCheckProc(_object))
            {
                if (_object.GetType() == typeof(LinkMenuTO))
                {
                    // Both branches end with a new model, so menus from a previous login never mix
                    // with the new response.
                    if (ApplicationCommonData.data.LegacyLinkMenu == null)
                    {
                        ApplicationCommonData.data.LegacyLinkMenu = new Main.Model.LinkMenuModel();
                    }
                    else
                    {
                        ApplicationCommonData.data.LegacyLinkMenu = null;
                        ApplicationCommonData.data.LegacyLinkMenu = new Main.Model.LinkMenuModel();
                    }
                    ApplicationCommonData.data.LegacyLinkMenu.LoadLinkMenu(_object as LinkMenuTO);
                }
            }
            else
            {
                Logger.writeInfo("LoginWorker/GetLinkMenus ERROR");
                if (ApplicationCommonData.data.LegacyLinkMenu == null)
                {
                    ApplicationCommonData.data.LegacyLinkMenu = new Main.Model.LinkMenuModel();
                }
                ApplicationCommonData.data.LegacyLinkMenu.IsShow = true;
                ApplicationCommonData.data.LegacyLinkMenu.IsLoadFail = true;
            }

            GetMobileBaseConfig();
        }

        /// <summary>
        /// Copies the server's feature switches into functionPolicy. A missing chatConfigModel
        /// switches off the attachment size limit and leaves MaxAttachSize as it was. A failed
        /// request leaves every policy unchanged, and the chain continues to getChatConfig in all
        /// cases.
        /// </summary>
        private void GetMobileBaseConfig()
        {
            if (isWorkerCancel) return;

            Object _object = null;

            try
            {
                ServerData xData = new ServerData();
                _object = xData.GetSyncCommand<MobileBaseConfigTO>(UrlManager.GetServerContext() + UrlManager.URL_MOBILE_BASE_CONFIG, null);
            }
            catch (Exception e)
            {
                _object = e;
                Logger.writeError("LoginWorker/GetMobileBaseConfig Exception " + e.Message);
            }

            if (SuccessCheckProc(_object))
            {
                if (_object.GetType() == typeof(MobileBaseConfigTO))
                {
                    MobileBaseConfigTO configData = (MobileBaseConfigTO)_object;
                    ApplicationCommonData.data.functionPolicy.UseNoteMail = configData.data.noteService;
                    ApplicationCommonData.data.functionPolicy.UseConference = configData.data.conference;
                    ApplicationCommonData.data.functionPolicy.UsePubsubCircle = configData.data.usePubsubCircle;
                    ApplicationCommonData.data.functionPolicy.UseSiteNameConfig = configData.data.useSiteNameConfig;
					ApplicationCommonData.data.functionPolicy.UseOrgUnfoldConfig = configData.data.useOrgUnfoldConfig;
                    
                    if (configData.data.chatConfigModel != null)
                    {
                        ApplicationCommonData.data.functionPolicy.chatPolicy.AttachSizeLimit = configData.data.chatConfigModel.attachSizeLimit;
                        ApplicationCommonData.data.functionPolicy.chatPolicy.MaxAttachSize = configData.data.chatConfigModel.maxAttachSize;
                    } else
                    {
                        ApplicationCommonData.data.functionPolicy.chatPolicy.AttachSizeLimit = false;
                    }                 
                }
                   
            }
            getChatConfig();
        }
        /// <summary> 채팅 서버 설정 가져옴</summary>
        private void getChatConfig()
        {
            // Fetches the chat server settings. Only a non-empty excludeExtension replaces the
            // stored value, so an empty one keeps the previous list. It continues to
            // MakeSiteRootOrg(0) regardless of the outcome.
            if (isWorkerCancel) return;
            Object _object = null;
            try
            {
                ServerData xData = new ServerData();
                _object = xData.GetSyncCommand<ChatConfigTO>(UrlManager.GetServerContext() + UrlManager.URL_CHAT_CONFIG, null);
            }
            catch (Exception e)
            {
                _object = e;
                Logger.writeError("LoginWorker/GetChatConfig Exception " + e.Message);
            }

            if (SuccessCheckProc(_object))
            {
                if (_object.GetType() == typeof(ChatConfigTO))
                {
                    ChatConfigTO configData = (ChatConfigTO)_object;
                    if (StringUtil.isNotEmpty(configData.data.excludeExtension))
                    {
                        ApplicationCommonData.data.functionPolicy.ExcludeExtension = configData.data.excludeExtension;
                    }
                }
            }
            MakeSiteRootOrg(0);
        }

        /// <summary>
        /// Moves MakeSiteRootOrg to the next company. Example with three companies: indexes 0, 1
        /// and 2 run, and at 2 the check 2 &lt; 2 fails, so a login continues to GetMyNews while a
        /// member sync returns to GetApnsUsers.
        /// </summary>
        private void MakeSiteRootOrgFactory(int companyIdx)
        {
            if (companyIdx < syncCompanyList.Count() - 1)
            {
                companyIdx++;
                MakeSiteRootOrg(companyIdx);
            }
            else
            {
                if (mCommand == CMD_MEMBERSYNC) return;
                GetMyNews();
            }
        }

        /// <summary>
        /// Creates the root org node of one company in SQLite, using the name stored for it in
        /// GroupCompany. companyIdx must be a valid index into syncCompanyList. Success advances
        /// through MakeSiteRootOrgFactory.
        /// </summary>
        private void MakeSiteRootOrg(int companyIdx)
        {
            Logger.writeInfo("LoginWorker/MakeSiteRootOrg() companyIdx=" + companyIdx);
            if (isWorkerCancel) return;

            AutoResetEvent waitHandle = new AutoResetEvent(false);
            object _object = null;
            OrganizationSqliteTask task = new OrganizationSqliteTask();
            task.delegateTaskComplete += (object obj) =>
            {
                _object = obj;
                waitHandle.Set();
            };
            task.MakeSiteRootOrg(syncCompanyList[companyIdx].CompanyId, ApplicationCommonData.data.GroupCompany.GetCompanyInfo(syncCompanyList[companyIdx].CompanyId).CompanyName);
            waitHandle.WaitOne();

            if (SuccessCheckProc(_object) == true)
            {
                MakeSiteRootOrgFactory(companyIdx);
            }
        }

        /// <summary>
        /// Last step of a login. The news response's own code and message become the login result,
        /// and the news data goes with it.
        /// </summary>
        private void GetMyNews()
        {
            if (isWorkerCancel) return;

            Object _object;
            try
            {
                ServerData xData = new ServerData();
                _object = xData.GetSyncCommand<MyNewsTO>(UrlManager.GetServerContext() + UrlManager.URL_MY_NEWS, null);
            }
            catch (Exception e)
            {
                _object = e;
                Logger.writeError("LoginWorker/GetMyNews Exception " + e.Message);
            }

            if (SuccessCheckProc(_object))
            {
                SetResult(MakeResult(((BaseTransObject)_object).code, ((BaseTransObject)_object).message, _object));
            }
        }
    }
}
