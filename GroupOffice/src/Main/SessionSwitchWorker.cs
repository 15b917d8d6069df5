/*
 * Switches the server session to another company in a background worker and, on success, updates
 * the current company id and name held in shared application data. sessionSwitchCommand stores the
 * company id in the parameter map and starts the command. excuteCommand then calls SessionSwitch,
 * which posts synchronously and reports the outcome through SetResult.
 */
using System;
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Login.TransObject;
using GroupOffice.Properties;
using GroupOffice.Util;

namespace GroupOffice.Main
{
    /// <summary>
    /// 회사 전환 (여러 회사 사용자): 서버 세션의 회사를 바꾸고 현재 회사 정보를 바꾼다.
    /// </summary>
    class SessionSwitchWorker : ServerWorkerBase
    {
        private const int CMD_SESSION_SWITCH = 1;
        private const string F_COMPANYID = "COMPANYID";

        private const string URL_SESSION_SWITCH = "/api/user/session/switch";

        public void sessionSwitchCommand(string companyId)
        {
            // Stored before initCommand because excuteCommand reads the id back from mParamMap
            // under the same key.
            mParamMap.Add(F_COMPANYID, companyId);
            initCommand(CMD_SESSION_SWITCH);
        }

        protected override void excuteCommand(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                switch (mCommand)
                {
                    case CMD_SESSION_SWITCH:
                        SessionSwitch(mParamMap[F_COMPANYID] as string, true);
                        break;
                }
            }
            catch (GOException ge)
            {
                Logger.writeError("SessionSwitchWorker/excuteCommand GOException ", ge.GoCode, " ", ge.GoMessage);
                // Server errors keep their own code and message; any other exception is reported
                // as a generic system error with the system error text.
                SetResult(MakeResult(ge.GoCode, ge.GoMessage, null));
            }
            catch (Exception err)
            {
                Logger.writeError("SessionSwitchWorker/excuteCommand Exception ", err.Message);
                SetResult(MakeResult(GOExCode.ERR_C_SYSTEM, Resources.MSG_ERR_SYSTEM, null));
            }
        }

        private void SessionSwitch(string companyId, bool retry)
        {
            ServerData xData = new ServerData();
            xData.SetUseSSL(ApplicationCommonData.data.IsHttps);
            xData.SetIgnoreSSL(ApplicationCommonData.data.IgnoreSSL);
            // The company id travels in the query string and no body is posted.
            SessionSwitchTO sto = xData.PostSyncCommand<SessionSwitchTO>(UrlManager.GetServerContext() + URL_SESSION_SWITCH + "?companyId=" + companyId, null);

            SuccessCheckType check = SuccessCheckProcWithAuth(sto);
            // A RETRY result is retried once: the recursive call passes retry=false, so a second
            // RETRY falls to the last branch and is reported instead of looping.
            if (check == SuccessCheckType.RETRY && retry)
            {
                SessionSwitch(companyId, false);
            }
            else if (check == SuccessCheckType.SUCCESS)
            {
                // The current company is looked up in the group company list by the id the server
                // returns in its response, not by the requested id.
                CompanyInfo info = ApplicationCommonData.data.GroupCompany.GetCompanyInfo(sto.data.companyId);
                ApplicationCommonData.data.CurruntCompany.CompanyId = info.CompanyId;
                ApplicationCommonData.data.CurruntCompany.CompanyName = info.CompanyName;
                SetResult(MakeResult(GOExCode.SUCCESS, string.Empty, sto));
            }
            else if (check == SuccessCheckType.RETRY)
            {
                SetResult(MakeResult(sto.code, sto.message, sto.name, null));
            }
        }
    }
}
