/*
 * Polls once a second on a BackgroundWorker and refreshes the Today home menu when auto-refresh is
 * enabled, the configured period has passed, the Today tab is showing and the window is in Normal
 * state. The worker thread only calls ReportProgress. The check and the refresh run in
 * processReport, on the context captured when the constructor started the worker. Close sets a
 * flag that ends the loop at its next pass.
 */
using GroupOffice.Main;
using GroupOffice.Common;
using GroupOffice.Util;
using System.ComponentModel;
using System.Threading;

namespace GroupOffice.Today{
    class AutoUpdater{
        private MainWindow mMainWindow;
        private TodayMgt todayMgt;
        /// <summary>
        /// Written by Close and read by run; the loop exits within about one second of it turning
        /// true.
        /// </summary>
        private bool isWorkerCancel;
        private BackgroundWorker refreshWorker;

        public AutoUpdater(MainWindow parent, TodayMgt todayMgt)
        {
            mMainWindow = parent;
            this.todayMgt = todayMgt;
            refreshWorker = new BackgroundWorker();
            refreshWorker.DoWork += new DoWorkEventHandler(run);
            // Needed before run calls ReportProgress, which otherwise throws.
            refreshWorker.WorkerReportsProgress = true;
            refreshWorker.ProgressChanged += new ProgressChangedEventHandler(processReport);
            refreshWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(processComplete);
            refreshWorker.RunWorkerAsync();
        }

        public void Close()
        {
            this.isWorkerCancel = true;
        }

        private bool checkUpdateState()
        {
            bool isUpate = false;
            if (!ApplicationConfigData.GetConfig().IsTodayAutoRefresh())
            {
                return isUpate;
            }
            int autoRefreshPeriod = ApplicationConfigData.GetConfig().GetTodayAutoRefreshPeriod();
            // Strict comparison: with a period of 5, a gap of 5 minutes waits and a gap of 6
            // refreshes.
            if ((todayMgt.GetLastUpdateDiffMinutes() > autoRefreshPeriod) && mMainWindow.GetCurrentMainTabType() == TabType.TODAY && mMainWindow.WindowState == System.Windows.WindowState.Normal)
            {
                isUpate = true;
            }
            return isUpate;
        }

        private void run(object sender, DoWorkEventArgs e)
        {
            while (!isWorkerCancel)
            {
                refreshWorker.ReportProgress(0);
                Thread.Sleep(1000);
            }
        }

        private void processReport(object sender, ProgressChangedEventArgs e)
        {
            if (checkUpdateState())
            {
                Logger.writeInfo("Today>AutoUpdater refresh ! ");
                todayMgt.refreshHomeMenu();
            }
        }

        private void processComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            Logger.writeInfo("Today/AutoUpdate processComplete!");
        }

    }
}
