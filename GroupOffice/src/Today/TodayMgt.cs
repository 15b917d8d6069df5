/*
 * Drives the Today page's card list, owning the CompositeCollection bound to the page's _todayList
 * and filling it in two stages. First, getHomeMenu asks a TodayWorker for the ordered menu and
 * puts one downloading placeholder per menu entry. Then getTodayData starts one worker per known
 * app, and each completion replaces the placeholder at that app's index with the returned entity
 * object or a failure item. requestWorkMap holds one worker per pending request, keyed by app
 * name, so refreshHomeMenu can tell whether anything is still running. orderedTodaySequence is
 * shared by all these steps and must be set before any per-app result is placed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GroupOffice.Today.TransObject;
using System.Collections;
using GroupOffice.Util;
using GroupOffice.Today.Worker;
using GroupOffice.Config;
using System.Windows;
using System.Windows.Controls;
using GroupOffice.Today.Convert;
using GroupOffice.Common;
using System.Windows.Data;

namespace GroupOffice.Today
{
    class TodayMgt
    {
        /// <summary>
        /// Items are placed by index, so position i belongs to the i-th entry of
        /// orderedTodaySequence.
        /// </summary>
        private CompositeCollection _todayListData = new CompositeCollection();
        private TodayPage todayPage;
        /// <summary>
        /// Each request assigns a new worker here, so this field refers only to the most recently
        /// created one.
        /// </summary>
        private TodayWorker todayWorker;
        /// <summary>
        /// Starts at construction so GetLastUpdateDiffMinutes has a value before the first
        /// successful load.
        /// </summary>
        private DateTime lastUpdateTime            = DateTime.Now;
        private Window mainWindow                  = null;
        private List<MobileMenu> orderedTodaySequence;
        /// <summary>
        /// Keys are the app names plus "homemenu", and each is removed when its worker completes.
        /// Hashtable.Add throws on a key that is already present, so a second request for the same
        /// key before the first completes fails at Add.
        /// </summary>
        private Hashtable requestWorkMap           = new Hashtable();
        /// <summary>
        /// Serializes the index replacements in the bound collection done by the two add methods.
        /// </summary>
        private readonly object lock_              = new object();
       
        public TodayMgt(TodayPage todayPage, Window window) {
            

            this.todayPage                         = todayPage;
            this.mainWindow                        = window;
            todayPage._todayList.ItemsSource       = _todayListData;
        }

        /// <summary>
        /// A last update 90 seconds ago returns 1.5.
        /// </summary>
        public double GetLastUpdateDiffMinutes() {
            return (DateTime.Now - lastUpdateTime).TotalMinutes;
        }

        public void DestroyMgt()
        {
            if (todayWorker != null)
            {
                // Only the latest worker's completion delegate is cleared; the list is then
                // emptied.
                todayWorker.ClearCommandCompleteDelegate();
            }
            _todayListData.Clear();
        }

        public void refreshHomeMenu()
        {
            // An empty map means no home-menu or app request is still pending. Otherwise the
            // refresh is skipped and only logged.
            if (requestWorkMap.Count == 0)
            {
                getHomeMenu(true);
            }
            else {
                Logger.writeInfo("Today running aleady reqeust  requestWorkMap.Count=" + requestWorkMap.Count);
            }
        }

        private void setLastUpdateTime() {
            this.lastUpdateTime                  = DateTime.Now;
            // The page shows this as year/month/day hour:minute through its bound data context.
            todayPage.dataContext.LastUpdateTime = lastUpdateTime.ToString("yyyy/MM/dd HH:mm");
        }

        /// <summary>
        /// isRefresh false is the first load from TodayPage.Init, and true comes from
        /// refreshHomeMenu.
        /// </summary>
        public void getHomeMenu(bool isRefresh) {
            todayWorker = new TodayWorker();
            requestWorkMap.Add("homemenu", todayWorker);
            todayWorker.CommandComplete += (CommandResultTO obj) =>
            {
                requestWorkMap.Remove("homemenu");
                CommandResultTO result = obj;
                if (result.code.Equals(GOExCode.SUCCESS))
                {
                    orderedTodaySequence = (List<MobileMenu>)result.obj;
                    // On first load the placeholders are always rebuilt. On refresh the old cards
                    // stay until replaced unless the menu count changed: 5 shown and 5 returned
                    // keeps them, while 6 returned clears and rebuilds.
                    if (!isRefresh || _todayListData.Count != orderedTodaySequence.Count)
                    {
                        _todayListData.Clear();
                        setDefaultView(orderedTodaySequence);
                    }
                    // Per-app requests start only after the order is stored, since their results
                    // are placed by index in that order.
                    getTodayData(orderedTodaySequence);
                    setLastUpdateTime();
                }
                else {
                    GOMsgBox.Show(result, mainWindow);
                }
            };

            todayWorker.GetHomeMenuCommand();
        }

        private void setDefaultView(List<MobileMenu> orderedTodaySequence) {
            // One downloading placeholder per menu entry keeps every later index replacement in
            // range.
            foreach (MobileMenu mobileMenu in orderedTodaySequence)
            {
                _todayListData.Add(new TodayDownlodingTO(mobileMenu, TodayUtil.getTodayListLocalViewName(orderedTodaySequence, mobileMenu.appName)));
            }
        }

        private void getTodayData(List<MobileMenu> orderedTodaySequence) {
            foreach (MobileMenu mobileMenu in orderedTodaySequence)
            {
                // Apps other than these seven get no request, so their placeholder stays in the
                // list.
                if (mobileMenu.appName.Equals("mail"))
                {
                    getTodayMail(mobileMenu);
                }
                else if (mobileMenu.appName.Equals("board"))
                {
                    getTodayBoard(mobileMenu);
                }
                else if (mobileMenu.appName.Equals("calendar"))
                {
                    getTodayCalendar(mobileMenu);
                }
                else if (mobileMenu.appName.Equals("approval"))
                {
                    getTodayApproval(mobileMenu);
                }
                else if (mobileMenu.appName.Equals("survey"))
                {
                    getTodaySurvey(mobileMenu);
                }
                else if (mobileMenu.appName.Equals("task"))
                {
                    getTodayTask(mobileMenu);
                }
                else if (mobileMenu.appName.Equals("report"))
                {
                    getTodayReport(mobileMenu);
                }
            }
        }

        private void addToListFailViewItem(MobileMenu mobileMenu, string appName) {
            try
            {
                lock (lock_)
                {
                    TodayFailTO failTO = new TodayFailTO(mobileMenu, TodayUtil.getTodayListLocalViewName(orderedTodaySequence, appName));
                    // If the app is not in the menu the position is -1, so the assignment fails
                    // and the catch logs it.
                    int position       = getTodayListPosition(appName);
                    _todayListData[position] = failTO;
                }
            }
            catch(Exception e) {
                Logger.writeError("TodayMgt/addToListFailViewItem Exception " + e.Message);    
            } 
        }

        private void addToListViewItem(MobileMenu mobileMenu, string appName, object dataobject) {
            try
            {
                lock (lock_)
                {
                    // The worker's result object must be a TodayEntityTO; otherwise the cast
                    // throws and is logged.
                    TodayEntityTO entityTO   = (TodayEntityTO)dataobject;
                    entityTO.localViewName   = TodayUtil.getTodayListLocalViewName(orderedTodaySequence, appName);
                    int position             = getTodayListPosition(appName);
                    _todayListData[position] = entityTO;
                }
            }
            catch (Exception e)
            {
                Logger.writeError("TodayMgt/addToListViewItem Exception " + e.Message);
            }

            // The update time is refreshed even when placing the item failed.
            setLastUpdateTime();
        }

        /// <summary>
        /// Each of the seven app getters differs only in key, worker command and app name. Each
        /// registers its worker, subscribes, removes the key on completion, then places a result or
        /// failure item.
        /// </summary>
        private void getTodayMail(MobileMenu mobileMenu) {

            todayWorker                          = new TodayWorker();
            requestWorkMap.Add("mail", todayWorker);

            todayWorker.CommandComplete += (CommandResultTO obj) =>
            {
                requestWorkMap.Remove("mail");
                CommandResultTO result           = obj;
                if (result.code.Equals(GOExCode.SUCCESS))
                {
                    addToListViewItem(mobileMenu, "mail", result.obj);
                }
                else
                {
                    addToListFailViewItem(mobileMenu, "mail");
                }
            };

            // The handler is attached before the command is sent, so the completion is not missed.
            todayWorker.GetTodayMailCommand();
        }

        private void getTodayBoard(MobileMenu mobileMenu)
        {

            todayWorker                          = new TodayWorker();
            requestWorkMap.Add("board", todayWorker);

            todayWorker.CommandComplete += (CommandResultTO obj) =>
            {
                requestWorkMap.Remove("board");
                CommandResultTO result = obj;
                if (result.code.Equals(GOExCode.SUCCESS))
                {
                    addToListViewItem(mobileMenu, "board", result.obj);
                }
                else
                {
                    addToListFailViewItem(mobileMenu, "board");
                }
            };

            todayWorker.GetTodayBoardCommand();
        }

        private void getTodayCalendar(MobileMenu mobileMenu)
        {

            todayWorker                = new TodayWorker();
            requestWorkMap.Add("calendar", todayWorker);

            todayWorker.CommandComplete += (CommandResultTO obj) =>
            {
                requestWorkMap.Remove("calendar");
                CommandResultTO result = obj;
                if (result.code.Equals(GOExCode.SUCCESS))
                {
                    addToListViewItem(mobileMenu, "calendar", result.obj);
                }
                else
                {
                    addToListFailViewItem(mobileMenu, "calendar");
                }
            };

            todayWorker.GetTodayCalendarCommand();
        }

        private void getTodayApproval(MobileMenu mobileMenu)
        {
            todayWorker                = new TodayWorker();
            requestWorkMap.Add("approval", todayWorker);

            todayWorker.CommandComplete += (CommandResultTO obj) =>
            {
                requestWorkMap.Remove("approval");
                CommandResultTO result = obj;
                if (result.code.Equals(GOExCode.SUCCESS))
                {
                    addToListViewItem(mobileMenu, "approval", result.obj);
                }
                else
                {
                    addToListFailViewItem(mobileMenu, "approval");
                }
            };

            todayWorker.GetTodayApprovalCommand();

        }

        private void getTodaySurvey(MobileMenu mobileMenu)
        {


            todayWorker                = new TodayWorker();
            requestWorkMap.Add("survey", todayWorker);

            todayWorker.CommandComplete += (CommandResultTO obj) =>
            {
                requestWorkMap.Remove("survey");
                CommandResultTO result = obj;
                if (result.code.Equals(GOExCode.SUCCESS))
                {
                    addToListViewItem(mobileMenu, "survey", result.obj);
                }
                else
                {
                    addToListFailViewItem(mobileMenu, "survey");
                }
            };

            todayWorker.GetTodaySurveyCommand();

        }

        private void getTodayTask(MobileMenu mobileMenu)
        {


            todayWorker                = new TodayWorker();
            requestWorkMap.Add("task", todayWorker);

            todayWorker.CommandComplete += (CommandResultTO obj) =>
            {
                requestWorkMap.Remove("task");
                CommandResultTO result = obj;
                if (result.code.Equals(GOExCode.SUCCESS))
                {
                    addToListViewItem(mobileMenu, "task", result.obj);
                }
                else
                {
                    addToListFailViewItem(mobileMenu, "task");
                }
            };

            todayWorker.GetTodayTaskCommand();

        }

        private void getTodayReport(MobileMenu mobileMenu)
        {

            todayWorker                = new TodayWorker();
            requestWorkMap.Add("report", todayWorker);

            todayWorker.CommandComplete += (CommandResultTO obj) =>
            {
                requestWorkMap.Remove("report");
                CommandResultTO result = obj;
                if (result.code.Equals(GOExCode.SUCCESS))
                {
                    addToListViewItem(mobileMenu, "report", result.obj);
                }
                else
                {
                    addToListFailViewItem(mobileMenu, "report");
                }
            };

            todayWorker.GetTodayReportCommand();

        }

        /// <summary>
        /// Linear search of the menu order, returning the first match's index or -1.
        /// </summary>
        private int getTodayListPosition(string appName) {
            int result = -1;
            for (int i = 0; i < orderedTodaySequence.Count; i++ ) {
                if (orderedTodaySequence[i].appName.Equals(appName)) {
                    result = i;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the menu url for an app, or an empty string when no entry has that name. Used by
        /// the page's icon and title clicks.
        /// </summary>
        public string getMemuUrl(string appName) {

            foreach (MobileMenu mobileMenu in orderedTodaySequence)
            {
                if (mobileMenu.appName.Equals(appName))
                {
                    return mobileMenu.url;
                }
            }

            return "";
        }
    }
}
