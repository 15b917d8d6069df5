/*
 * Fetches the data for the home screen's "today" panels (mail, board, calendar, approval, survey,
 * task, report) and the home menu from the server. A public Get...Command method stores a command
 * code through initCommand. Later, excuteCommand, which has the BackgroundWorker DoWork signature,
 * reads the code back from mCommand and calls the matching private fetcher. Each fetcher checks
 * isWorkerCancel, makes one synchronous form-urlencoded request, and calls itself again when
 * IsUnAuthenticate flags the response. It then passes a code, a message and a payload to SetResult
 * through MakeResult. The home menu fetch also reconciles the server's menu list with an order
 * saved per company in the local config.
 */
using GroupOffice.Common.Server;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using GroupOffice.Util;
using GroupOffice.Config;
using GroupOffice.Common;
using GroupOffice.Login.Worker;
using static GroupOffice.Common.Server.ServerData;
using static GroupOffice.Login.Worker.SessionCheckerTask;
using GroupOffice.Today.TransObject;

namespace GroupOffice.Today.Worker
{
    class TodayWorker : ServerWorkerBase
    {
        /// <summary>
        /// Command codes passed to initCommand and matched in excuteCommand; each must be distinct,
        /// since the switch selects by value alone.
        /// </summary>
        private const int CMD_HOME_MENU = 1;
        private const int CMD_TODAY_MAIL = 2;
        private const int CMD_TODAY_BORDER = 3;
        private const int CMD_TODAY_CALENDAR = 4;
        private const int CMD_TODAY_APPROVAL = 5;
        private const int CMD_TODAY_SERVEY = 6;
        private const int CMD_TODAY_TASK = 7;
        private const int CMD_TODAY_REPORT = 8;
        /// <summary>
        /// Each Get...Command method only selects the request; nothing is fetched here, the fetch
        /// happens when excuteCommand runs with this code in mCommand.
        /// </summary>
        public void GetHomeMenuCommand()
        {
            initCommand(CMD_HOME_MENU);
        }
        public void GetTodayMailCommand()
        {
            initCommand(CMD_TODAY_MAIL);
        }

        public void GetTodayBoardCommand()
        {
            initCommand(CMD_TODAY_BORDER);
        }

        public void GetTodayCalendarCommand()
        {
            initCommand(CMD_TODAY_CALENDAR);
        }

        public void GetTodayApprovalCommand()
        {
            initCommand(CMD_TODAY_APPROVAL); 
        }

        public void GetTodaySurveyCommand()
        {
            initCommand(CMD_TODAY_SERVEY);
        }

        public void GetTodayTaskCommand()
        {
            initCommand(CMD_TODAY_TASK);   
        }

        public void GetTodayReportCommand()
        {
            initCommand(CMD_TODAY_REPORT);
        }

        /// <summary>
        /// Dispatches on the code last stored by initCommand; a code not listed here matches no
        /// case, so no fetcher runs and this method sets no result.
        /// </summary>
        protected override void excuteCommand(object sender, DoWorkEventArgs e)
        {
            switch (mCommand)
            {
                case CMD_HOME_MENU:
                    GetHomeMenu();
                    break;
                case CMD_TODAY_MAIL:
                    GetTodayMail();
                    break;
                case CMD_TODAY_BORDER:
                    GetTodayBorder();
                    break;
                case CMD_TODAY_CALENDAR:
                    GetTodayCalendar();
                    break;
                case CMD_TODAY_APPROVAL:
                    GetTodayApproval();
                    break;
                case CMD_TODAY_SERVEY:
                    GetTodaySurvay();
                    break;
                case CMD_TODAY_TASK:
                    GetTodayTask();
                    break;
                case CMD_TODAY_REPORT:
                    GetTodayReport();
                    break;
            } 
        }

        /// <summary>
        /// Requests today's undone reports; the other panel fetchers below follow the same cancel,
        /// request, retry and error-mapping steps.
        /// </summary>
        private void GetTodayReport()
        {

            // Cancellation is reported as ERR_C_WORK_CANCEL with an empty message and payload, and
            // the request is skipped.
            if (isWorkerCancel)
            {
                SetResult(MakeResult(GOExCode.ERR_C_WORK_CANCEL, string.Empty, string.Empty));
                return;
            }

            try
            {
                ServerData serverData = new ServerData();
                serverData.SetContentType(CONTENTTYPE_FORM_URLENCODE);
                // page=0&offset=5 asks for the first page of at most five entries, the same size
                // the other panels use.
                TodayReportTO to = serverData.GetSyncCommand<TodayReportTO>(UrlManager.GetServerContext() + "/api/report/undone/today?page=0&offset=5", null);

                // When the response is flagged as unauthenticated, the whole method runs again,
                // cancel check included; the return keeps this stale response from also being
                // reported.
                if (IsUnAuthenticate(to))
                {
                    GetTodayReport();
                    return;
                }
                // A response that gets this far is reported as SUCCESS whatever code it carries,
                // with the server message and the whole transfer object as payload.
                SetResult(MakeResult(GOExCode.SUCCESS, to.message, to));

            }
            catch (GOException e)
            {
                // Errors already classified as GOException keep their own code and message.
                SetResult(MakeResult(e.GoCode, e.GoMessage, e));
            }
            catch (Exception e)
            {
                // Any other exception is logged by its message only and mapped to ERR_C_WORKFLOW
                // with the resource text.
                Logger.writeError("GetTodayReport IOException ", e.Message);
                SetResult(MakeResult(GOExCode.ERR_C_WORKFLOW, Properties.Resources.MSG_ERR_WORKFLOW, e));
            }
        }

        private void GetTodayTask()
        {

            if (isWorkerCancel)
            {
                SetResult(MakeResult(GOExCode.ERR_C_WORK_CANCEL, string.Empty, string.Empty));
                return;
            }

            try
            {
                ServerData serverData = new ServerData();
                serverData.SetContentType(CONTENTTYPE_FORM_URLENCODE);
                // First page of five from the associated-task endpoint.
                TodayTaskTO to = serverData.GetSyncCommand<TodayTaskTO>(UrlManager.GetServerContext() + "/api/task/associated?page=0&offset=5", null);

                if (IsUnAuthenticate(to))
                {
                    GetTodayTask();
                    return;
                }
                SetResult(MakeResult(GOExCode.SUCCESS, to.message, to));

            }
            catch (GOException e)
            {
                SetResult(MakeResult(e.GoCode, e.GoMessage, e));
            }
            catch (Exception e)
            {
                Logger.writeError("GetTodayTask IOException ", e.Message);
                SetResult(MakeResult(GOExCode.ERR_C_WORKFLOW, Properties.Resources.MSG_ERR_WORKFLOW, e));
            }
        }

        private void GetTodaySurvay()
        {
            if (isWorkerCancel)
            {
                SetResult(MakeResult(GOExCode.ERR_C_WORK_CANCEL, string.Empty, string.Empty));
                return;
            }

            try
            {
                ServerData serverData = new ServerData();
                serverData.SetContentType(CONTENTTYPE_FORM_URLENCODE);
                // Same steps as GetTodayReport; the survey list is sorted by id, descending.
                TodaySurveyTO to = serverData.GetSyncCommand<TodaySurveyTO>(UrlManager.GetServerContext() + "/api/survey/list/todo?page=0&offset=5&property=id&direction=desc", null);

                if (IsUnAuthenticate(to))
                {
                    GetTodaySurvay();
                    return;
                }
                SetResult(MakeResult(GOExCode.SUCCESS, to.message, to));

            }
            catch (GOException e)
            {
                SetResult(MakeResult(e.GoCode, e.GoMessage, e));
            }
            catch (Exception e)
            {
                Logger.writeError("GetTodaySurvay IOException ", e.Message);
                SetResult(MakeResult(GOExCode.ERR_C_WORKFLOW, Properties.Resources.MSG_ERR_WORKFLOW, e));
            }
        }

        private void GetTodayApproval()
        {

            if (isWorkerCancel)
            {
                SetResult(MakeResult(GOExCode.ERR_C_WORK_CANCEL, string.Empty, string.Empty));
                return;
            }

            try
            {
                ServerData serverData = new ServerData();
                serverData.SetContentType(CONTENTTYPE_FORM_URLENCODE);
                // Pending approvals, first page of five, sorted by document.draftedAt, descending.
                TodayApprovalTO to = serverData.GetSyncCommand<TodayApprovalTO>(UrlManager.GetServerContext() + "/api/approval/todo?page=0&offset=5&property=document.draftedAt&direction=desc", null);

                if (IsUnAuthenticate(to))
                {
                    GetTodayApproval();
                    return;
                }
                SetResult(MakeResult(GOExCode.SUCCESS, to.message, to));

            }
            catch (GOException e)
            {
                SetResult(MakeResult(e.GoCode, e.GoMessage, e));
            }
            catch (Exception e)
            {
                Logger.writeError("GetTodayApproval IOException ", e.Message);
                SetResult(MakeResult(GOExCode.ERR_C_WORKFLOW, Properties.Resources.MSG_ERR_WORKFLOW, e));
            }
        }

        private void GetTodayCalendar()
        {

            if (isWorkerCancel)
            {
                SetResult(MakeResult(GOExCode.ERR_C_WORK_CANCEL, string.Empty, string.Empty));
                return;
            }

            try
            {
                ServerData serverData = new ServerData();
                serverData.SetContentType(CONTENTTYPE_FORM_URLENCODE);
                // Today's events for the current user (user/me), first page of five.
                TodayCalendarTO to = serverData.GetSyncCommand<TodayCalendarTO>(UrlManager.GetServerContext() + "/api/calendar/user/me/event/today?page=0&offset=5", null);

                if (IsUnAuthenticate(to))
                {
                    GetTodayCalendar();
                    return;
                }
                SetResult(MakeResult(GOExCode.SUCCESS, to.message, to));

            }
            catch (GOException e)
            {
                SetResult(MakeResult(e.GoCode, e.GoMessage, e));
            }
            catch (Exception e)
            {
                Logger.writeError("GetTodayCalendar IOException ", e.Message);
                SetResult(MakeResult(GOExCode.ERR_C_WORKFLOW, Properties.Resources.MSG_ERR_WORKFLOW, e));
            }
        }

        private void GetTodayBorder()
        {

            if (isWorkerCancel)
            {
                SetResult(MakeResult(GOExCode.ERR_C_WORK_CANCEL, string.Empty, string.Empty));
                return;
            }

            try
            {
                ServerData serverData = new ServerData();
                serverData.SetContentType(CONTENTTYPE_FORM_URLENCODE);
                // The board endpoint takes the same page and offset values, only in the opposite
                // order.
                TodayBoardTO to = serverData.GetSyncCommand<TodayBoardTO>(UrlManager.GetServerContext() + "/api/board/myhome/gadget?offset=5&page=0", null);

                if (IsUnAuthenticate(to))
                {
                    GetTodayBorder();
                    return;
                }
                SetResult(MakeResult(GOExCode.SUCCESS, to.message, to));

            }
            catch (GOException e)
            {
                SetResult(MakeResult(e.GoCode, e.GoMessage, e));
            }
            catch (Exception e)
            {
                Logger.writeError("GetTodayBorder IOException ", e.Message);
                SetResult(MakeResult(GOExCode.ERR_C_WORKFLOW, Properties.Resources.MSG_ERR_WORKFLOW, e));
            }
        }

        private void GetTodayMail()
        {

            if(isWorkerCancel)
            {
                SetResult(MakeResult(GOExCode.ERR_C_WORK_CANCEL, string.Empty, string.Empty));
                return;
            }

            try
            {
                ServerData serverData = new ServerData();
                serverData.SetContentType(CONTENTTYPE_FORM_URLENCODE);
                // Unlike the other panels, this query uses count=5 and type=today, then appends
                // the inbox, term, read-state and page filters built from local settings.
                TodayMailTO to = serverData.GetSyncCommand<TodayMailTO>(UrlManager.GetServerContext() + "/api/mail/message/gadget/today?count=5&type=today" + getMailRequestUrl(), null);

                if (IsUnAuthenticate(to))
                {
                    GetTodayMail();
                    return;
                }
                SetResult(MakeResult(GOExCode.SUCCESS, to.message, to));

            }
            catch (GOException e)
            {
                SetResult(MakeResult(e.GoCode, e.GoMessage, e));
            }
            catch (Exception e)
            {
                Logger.writeError("GetTodayMail IOException ", e.Message);
                SetResult(MakeResult(GOExCode.ERR_C_WORKFLOW, Properties.Resources.MSG_ERR_WORKFLOW, e));
            }
        }
        /// <summary>
        /// Builds the mail filter query from three local config strings, each parsed by name into
        /// its enum. Example: ALL, ALLDAY and UNREAD give
        /// "&amp;inbox=off&amp;today=off&amp;unseen=on&amp;page=1". Any other value of the first
        /// two turns their flag on, and any other read setting turns unseen off. A string that is
        /// not a member name makes Enum.Parse throw, which GetTodayMail's general catch reports as
        /// ERR_C_WORKFLOW.
        /// </summary>
        private string getMailRequestUrl()
        {
            StringBuilder sb = new StringBuilder();
            if (GroupOffice.Config.Today.TodayMailBox.ALL == (GroupOffice.Config.Today.TodayMailBox)Enum.Parse(typeof(GroupOffice.Config.Today.TodayMailBox), ApplicationConfigData.GetConfig().GetTodayMailBox()))
            {
                sb.Append("&inbox=off");
            }
            else
            {
                sb.Append("&inbox=on");
            }
            if (GroupOffice.Config.Today.TodayMailTerm.ALLDAY == (GroupOffice.Config.Today.TodayMailTerm)Enum.Parse(typeof(GroupOffice.Config.Today.TodayMailTerm), ApplicationConfigData.GetConfig().GetTodayMailTerm()))
            {
                sb.Append("&today=off");
            }
            else
            {
                sb.Append("&today=on");
            }
            if (GroupOffice.Config.Today.TodayMailIsRead.UNREAD == (GroupOffice.Config.Today.TodayMailIsRead)Enum.Parse(typeof(GroupOffice.Config.Today.TodayMailIsRead), ApplicationConfigData.GetConfig().GetTodayMailIsRead()))
            {
                sb.Append("&unseen=on");
            }
            else
            {
                sb.Append("&unseen=off");
            }

            // The mail query always asks for page=1, while the other panels send page=0.
            sb.Append("&page=1");

            return sb.ToString();
        }
        private void GetHomeMenu()
        {
            if (isWorkerCancel)
            {
                SetResult(MakeResult(GOExCode.ERR_C_WORK_CANCEL, string.Empty, string.Empty));
                return;
            }

            try
            {
                
                ServerData serverData = new ServerData();
                serverData.SetContentType(CONTENTTYPE_FORM_URLENCODE);
                HomeMenuTO homeMenuTO = serverData.GetSyncCommand<HomeMenuTO>(UrlManager.GetServerContext() + UrlManager.URL_HOME_MENU, null);

                if (IsUnAuthenticate(homeMenuTO))
                {
                    GetHomeMenu();
                    return;
                }
                // Only the home menu inspects the response code: a non-SUCCESS code is passed on
                // with the server message and a null payload instead of a menu list.
                if (homeMenuTO.code.Equals(GOExCode.SUCCESS))
                {
                    GetHomeMenuSuccessProc(homeMenuTO);
                }
                else {
                    SetResult(MakeResult(homeMenuTO.code, homeMenuTO.message, null));
                }

            }
            catch (GOException e)
            {
                SetResult(MakeResult(e.GoCode, e.GoMessage, e));
            }
            catch (Exception e)
            {
                Logger.writeError("GetHomeMenu IOException ", e.Message);
                SetResult(MakeResult(GOExCode.ERR_C_WORKFLOW, Properties.Resources.MSG_ERR_WORKFLOW, e));
            }
        }

        /// <summary>
        /// Decides the panel order. If nothing is saved for this company, or the saved count
        /// differs from the server's today menus, the server order is saved and used. Otherwise the
        /// saved names reorder the server menus. Example: saved [B, A] with server [A, B] keeps B
        /// first; saved [A, B] with server [A, B, C] overwrites the saved list with [A, B, C].
        /// </summary>
        private void GetHomeMenuSuccessProc(HomeMenuTO homeMenuTO)
        {
            
            List<MobileMenu> menus;
            // The saved sequence is keyed by the current company, so each company keeps its own
            // order.
            String companyId = ApplicationCommonData.data.CurruntCompany.CompanyId;
            List<String> localOrderedAppNames = ApplicationConfigData.GetConfig().GetTodaySequence(companyId);
            // Only menus that TodayUtil picks out as today panels take part in the comparison and
            // in the result.
            List<MobileMenu> onlyTodayMenus = TodayUtil.getOnlyTodayMenu(homeMenuTO.data.menuConfigModel);

            if (localOrderedAppNames == null || localOrderedAppNames.Count() == 0 || isModifyTodayData(localOrderedAppNames, onlyTodayMenus))
            {
                List<String> serverOrderedAppNames = convertHomeMenuToList(onlyTodayMenus);
                ApplicationConfigData.GetConfig().SetTodaySequence(companyId, serverOrderedAppNames);
                menus = onlyTodayMenus;
            }
            else
            {
                menus = TodayUtil.convertLocalAppStrToTodayMenu(onlyTodayMenus, localOrderedAppNames);
            }

            // View names are set after ordering, on whichever list was chosen, so both branches
            // get them.
            TodayUtil.setLocalViewName(menus);
            SetResult(MakeResult(homeMenuTO.code, homeMenuTO.message, menus));

        }

        /// <summary>
        /// Keeps the server order and any duplicates; a null list gives an empty list, which is
        /// then what gets saved.
        /// </summary>
        private List<String> convertHomeMenuToList(List<MobileMenu> mobileMenus)
        {
            List<String> appNames = new List<string>();

            if (mobileMenus != null)
            {

                foreach (MobileMenu mobileMenu in mobileMenus)
                {
                    appNames.Add(mobileMenu.appName);
                }
            }

            return appNames;
        }

        /// <summary>
        /// Only the counts are compared: lists of equal length return false even when the names
        /// differ, and then the saved order is applied.
        /// </summary>
        private bool isModifyTodayData(List<String> localOrderedAppNames, List<MobileMenu> serverMenus)
        {

            if (localOrderedAppNames.Count != serverMenus.Count)
            {
                return true;
            }

            return false;
        }
    }
}
