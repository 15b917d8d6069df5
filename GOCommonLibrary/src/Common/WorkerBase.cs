/*
 * Runs commands on a BackgroundWorker for subclasses such as ServerData. initCommand creates and
 * starts the worker, run forwards to the subclass's excuteCommand on the worker thread, SetResult
 * stores the outcome in mResultObject, and CommandTaskComplete raises CommandComplete with it.
 * Progress flows from ReportStatus through progressChanged to CommandStatus, and CancelWorker only
 * sets a flag that the running command has to check.
 */
using System;
using System.Collections;
using System.ComponentModel;
using GroupOffice.Util;

namespace GroupOffice.Common
{

    public abstract class WorkerBase
    {
        public delegate void DelegateCommandComplete(CommandResultTO commandResult);
        public delegate void DelegateCommandStatus(Object status);
        public event DelegateCommandComplete CommandComplete;
        /// <summary>
        /// Starts with an empty handler so progressChanged can raise it with no subscriber;
        /// CommandComplete has none and needs a subscriber before a command finishes.
        /// </summary>
        public event DelegateCommandStatus CommandStatus = (Object param) => { };

        protected int mCommand;
        protected BackgroundWorker mBaseCommandWorker;
        protected Hashtable mParamMap = new Hashtable();
        /// <summary>
        /// Minimum step, in whole percent, between throttled Doing reports; a report passes only
        /// when the step is strictly greater.
        /// </summary>
        protected int mReportStatusPercent = 20;
        protected bool isWorkerCancel;

        private int preCurrentSize;
        protected bool mReportStatusUse;
        protected CommandResultTO mResultObject;

        protected abstract void excuteCommand(object sender, DoWorkEventArgs e);

        /// <summary>
        /// An exception from excuteCommand becomes ERR_C_SYSTEM, and a cancelled command that set
        /// no result gets ERR_C_WORK_CANCEL.
        /// </summary>
        protected void CommandTaskComplete(Object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Logger.writeError("WorkerBase/CommandTaskComplete Command=" + mCommand + ", Exception msg - " + e.Error.Message);
                SetResult(GOExCode.ERR_C_SYSTEM, e.Error.Message, null);
            }
            if (mResultObject == null && isWorkerCancel)
            {
                CommandResultTO commandResult = new CommandResultTO();
                commandResult.code = GOExCode.ERR_C_WORK_CANCEL;
                mResultObject = commandResult;
            }
            
            CommandComplete(mResultObject);
        }
     
        protected void initCommand(int cmdType, bool reportStatus)
        {
            mCommand = cmdType;
            initCommand(reportStatus);
        }

        protected void initCommand(bool reportStatus)
        {
            // A fresh worker per command, wired to run, progressChanged and CommandTaskComplete;
            // ReCommand later restarts this same worker.
            mBaseCommandWorker = new BackgroundWorker();
            mBaseCommandWorker.DoWork += new DoWorkEventHandler(run);
            mBaseCommandWorker.WorkerReportsProgress = reportStatus;
            mBaseCommandWorker.ProgressChanged += new ProgressChangedEventHandler(progressChanged);
            mBaseCommandWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CommandTaskComplete);
            mBaseCommandWorker.RunWorkerAsync();
        }

        protected void ReCommand()
        {
            mBaseCommandWorker.RunWorkerAsync();
        }

        protected void ReportStatus(int progress, DownUploadStatusInfo status)
        {
            try
            {
                // Throttle example: a totalSize of 100000 with 10240-byte steps gives 10% and then
                // 20%, which is not above 20, and then 30%. The third step is therefore reported,
                // and preCurrentSize becomes 30720. Start and Finish, and every report when the
                // throttle is off, pass straight through.
                if (mReportStatusUse && (status.status == DownUploadStatus.Doing))
                {
                    int percent = (int)(((float)(status.currentSize - preCurrentSize) / (float)status.totalSize) * 100);
                    if (percent > mReportStatusPercent)
                    {
                        preCurrentSize = status.currentSize;
                        mBaseCommandWorker.ReportProgress(progress, status);
                    }
                }
                else
                {
                    mBaseCommandWorker.ReportProgress(progress, status);
                }
            }
            catch (Exception ex)
            {
                // ReportProgress throws InvalidOperationException when the worker was started
                // without progress reporting; the report is then dropped and only logged.
                Logger.writeError("ReportStatus Exception-" + ex.Message);
            }
        }

        private void progressChanged(Object sender, ProgressChangedEventArgs e)
        {
            CommandStatus(e.UserState);
        }

        private void run(object sender, DoWorkEventArgs e)
        {
            excuteCommand(sender, e);
        }

        /// <summary>
        /// Each overload replaces mResultObject, so the last call before the worker finishes
        /// decides the result.
        /// </summary>
        protected void SetResult(string code, string message, string name, object _object)
        {
            CommandResultTO resultTO = new CommandResultTO();
            resultTO.code = code;
            resultTO.message = message;
            resultTO.name = name;
            resultTO.obj = _object;
            mResultObject = resultTO;
        }

        protected void SetResult(string code, string message, object _object)
        {
            CommandResultTO resultTO = new CommandResultTO();
            resultTO.code = code;
            resultTO.message = message;
            resultTO.obj = _object;
            mResultObject = resultTO;
        }

        /// <summary>
        /// Only raises the flag; a command stops only where its own code checks isWorkerCancel, as
        /// DownloadFile does between chunks.
        /// </summary>
        public void CancelWorker()
        {
            isWorkerCancel = true;
        }
    }
}
