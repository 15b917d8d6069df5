/*
 * Runs one command on a BackgroundWorker and reports its outcome through the CommandComplete
 * event. A subclass calls an initCommand overload, which builds and starts the worker.
 * excuteCommand then runs off the calling thread, may call ReportStatus for progress, and records
 * its outcome with SetResult; CommandTaskComplete hands that result to subscribers. Singleton
 * commands register in a static table keyed by command number, so a second start of the same
 * command is ignored until SetResult or CancelWorker removes the entry.
 */
using GroupOffice.Properties;
using GroupOffice.Util;
using System;
using System.Collections;
using System.ComponentModel;
using System.Threading;

namespace GroupOffice.Common
{
    public abstract class WorkerBase
    {

        /// <summary>
        /// Shared by every worker: maps a singleton command number to its BackgroundWorker, and
        /// also serves as the lock object for adds and removes.
        /// </summary>
        private static Hashtable instances = new Hashtable();

        public delegate void DelegateCommandComplete(CommandResultTO commandResult);

        protected int mCommand;
        protected bool isWorkerCancel;
        private bool isWorkerComplete ;

        protected CommandResultTO mResultObject;

        /// <summary>
        /// Starting with an empty delegate lets CommandTaskComplete invoke it without a null check
        /// even when nobody subscribed.
        /// </summary>
        private DelegateCommandComplete CommandCompleteDel = delegate (CommandResultTO commandResult) { };

        public event DelegateCommandComplete CommandComplete
        {
            add { CommandCompleteDel += value; }
            remove { CommandCompleteDel -= value; }
        }


        public delegate void DelegateCommandStatus(object status);

        private DelegateCommandStatus CommanadStatusDel = delegate (object status) { };

        private ArrayList mChildWorker;

        public void AddChildWorker(WorkerBase wb)
        {
            if (mChildWorker == null)
            { mChildWorker = new ArrayList();}

            mChildWorker.Add(wb);
        }

        public event DelegateCommandStatus CommandStatus
        {
            add { CommanadStatusDel += value; }
            remove { CommanadStatusDel -= value; }
        }

        protected BackgroundWorker mBaseCommandWorker;
        protected Hashtable mParamMap = new Hashtable();

        private bool isSingleTon=false;
        /// <summary>
        /// Size already covered by the last reported progress; ReportStatus measures growth from
        /// here.
        /// </summary>
        private int preCurrentSize = 0;

        protected bool mReportStatusUse = false;
        /// <summary>
        /// Minimum growth, in percent of totalSize, before another Doing progress report goes out.
        /// </summary>
        protected int mReportStatusPercent = 20;

        public WorkerBase()
        {

        }

        public void ClearCommandCompleteDelegate()
        {
            CommandCompleteDel = delegate (CommandResultTO commandResult) { };
        }

        
        /// <summary>
        /// Runs when excuteCommand returns or throws. An exception replaces any stored result with
        /// a system error, and a cancelled worker that stored nothing gets a cancel result.
        /// Otherwise subscribers get whatever SetResult stored last, which is null if it was never
        /// called.
        /// </summary>
        protected void CommandTaskComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Logger.writeError("WorkerBase/CommandTaskComplete Command=" + mCommand + ", Exception msg - " + e.Error.Message);
                SetResult(MakeResult(GOExCode.ERR_C_SYSTEM, Resources.MSG_ERR_SYSTEM, null));
            }

            if (mResultObject == null)
            {
                if (isWorkerCancel)
                {
                    CommandResultTO crto = new CommandResultTO();
                    crto.code = GOExCode.ERR_C_WORK_CANCEL;
                    mResultObject = crto;

                }
            }

            CommandCompleteDel(mResultObject);
        }

        /// <summary>
        /// mCommand is set before the worker starts because the completion handler's error log
        /// reads it.
        /// </summary>
        protected void initCommand(int cmdType, bool reportStatus)
        {
            mCommand = cmdType;
            initCommand(reportStatus);
        }

        protected void initCommand(int cmdType)
        {
            initCommand(cmdType, false);
        }

        /// <summary>
        /// If the command number is already registered, the call returns without starting anything
        /// or raising CommandComplete. Otherwise the worker is started and registered while holding
        /// the table lock.
        /// </summary>
        protected void initCommandSingleton(int cmdType, bool reportStatus)
        {
            mCommand = cmdType;
            isSingleTon = true;

            if (isSingleTon)
            {
                if (instances.Contains(mCommand))
                {
                    Logger.writeInfo("Aleady command Started ignore this command mCommand=" + mCommand);
                    return;
                }
                else
                {
                    bool lockTaken = false;

                    try
                    {
                        Monitor.Enter(instances, ref lockTaken);
                        initCommand(reportStatus);
                        instances.Add(mCommand, mBaseCommandWorker);

                    }
                    finally
                    {
                        if (lockTaken) Monitor.Exit(instances);
                    }
                }
            }
            else
            {
                initCommand(reportStatus);
            }
            
        }

        protected bool isCommandInstance(int cmdType)
        {

            return instances.Contains(cmdType);
        }

        /// <summary>
        /// Creates a fresh BackgroundWorker on every call and wires all handlers before
        /// RunWorkerAsync starts it. Progress reporting is enabled only when reportStatus is true.
        /// </summary>
        protected void initCommand(bool reportStatus)
        {
            mReportStatusUse = reportStatus;
            mBaseCommandWorker = new BackgroundWorker();
            mBaseCommandWorker.DoWork += new DoWorkEventHandler(run);
            mBaseCommandWorker.WorkerReportsProgress = reportStatus;
            mBaseCommandWorker.ProgressChanged += new ProgressChangedEventHandler(progressChanged);
            mBaseCommandWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CommandTaskComplete);
            mBaseCommandWorker.RunWorkerAsync();
        }

        protected abstract void excuteCommand(object sender, DoWorkEventArgs e);

        /// <summary>
        /// Reruns excuteCommand on the existing worker with the same handlers; BackgroundWorker
        /// refuses to start again while it is still busy.
        /// </summary>
        protected void ReCommand()
        {
            mBaseCommandWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Doing updates are throttled: one is reported only when currentSize has grown by more
        /// than mReportStatusPercent percent of totalSize since the last report. With totalSize
        /// 1000 and the default 20, currentSize 250 gives 25, so it reports and remembers 250; 400
        /// then gives 15 and is skipped. Other statuses always report, and exceptions are logged
        /// and swallowed.
        /// </summary>
        protected void ReportStatus(int progress, DownUploadStatusInfo status)
        {
            try {

                if (mReportStatusUse)
                {
                    if (status.status == DownUploadStatus.Doing)
                    {
                        int perc = (int)(((float)(status.currentSize - preCurrentSize) / (float)status.totalSize) * 100);

                        if (perc > mReportStatusPercent)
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

            }
            catch (Exception ex)
            {
                Logger.writeError("ReportStatus Exception-", ex.Message);
            }
        }


        /// <summary>
        /// Forwards the status object to CommandStatus subscribers on the context BackgroundWorker
        /// uses for progress events.
        /// </summary>
        private void progressChanged(object sender, ProgressChangedEventArgs e)
        {
            CommanadStatusDel(e.UserState);
        }

        private void run(object sender, DoWorkEventArgs e)
        {

            excuteCommand(sender, e);
        }

        /// <summary>
        /// Besides storing the result, marks the worker complete and frees a singleton command
        /// number so the same command can start again. A later call overwrites an earlier result.
        /// </summary>
        protected void SetResult(CommandResultTO crto)
        {
            
            mResultObject = crto;

            isWorkerComplete = true;

            if (isSingleTon)
            {
                bool lockTaken = false;

                try
                {
                    Monitor.Enter(instances, ref lockTaken);
                    instances.Remove(mCommand);

                }
                finally
                {
                    if (lockTaken) Monitor.Exit(instances);
                }
            }
        }

        protected void SetResult(string code, string message, object _object)
        {
            SetResult(MakeResult(code, message, _object));
        }

        protected CommandResultTO MakeResult(string code,string message,string name, object _object)
        {
            
          CommandResultTO cto = new CommandResultTO();
          cto.code = code;
          cto.message = message;
          cto.name = name;
          cto.obj = _object;

         return cto;
        }


        protected CommandResultTO MakeResult(string code, string message, object _object)
        {

            CommandResultTO cto = new CommandResultTO();
            cto.code = code;
            cto.message = message;
            cto.obj = _object;

            return cto;
        }


        public bool IsComplete() {
            return isWorkerComplete;
        
        }

        /// <summary>
        /// Only sets flags and frees the singleton slot; the BackgroundWorker keeps running, so the
        /// command ends early only if excuteCommand checks isWorkerCancel. Child workers added
        /// through AddChildWorker are cancelled the same way.
        /// </summary>
        public void CancelWorker()
        {

            isWorkerCancel = true;

            if(mChildWorker!=null)
            {
                foreach (WorkerBase wb in mChildWorker)
                {
                    wb.CancelWorker();
                }
            }


            if (isSingleTon)
            {
                bool lockTaken = false;

                try
                {
                    Monitor.Enter(instances, ref lockTaken);
                    instances.Remove(mCommand);

                }
                finally
                {
                    if (lockTaken) Monitor.Exit(instances);
                }
            }

        }

    }
}
