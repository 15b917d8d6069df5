/*
 * Base for database tasks that run a subclass's worker method on a BackgroundWorker and report the
 * result through two events once it finishes.
 */
using System;
using System.ComponentModel;
using GroupOffice.Properties;
using GroupOffice.Util;
using System.Collections;

namespace GroupOffice.Common.Sqlite
{
    /// <summary>
    /// worker 쓰레드 클래스 (추출되지않는 패키지/클래스 관계도때문에 부득이하게 lib에 넣음...)
    /// </summary>
    abstract class SqliteTask
    {
        protected int mCommand;
        protected Hashtable mParamMap = new Hashtable();
        protected Object mResultObject;
        public delegate void TaskComplete(Object resultObj);
        /// <summary>
        /// Both events start with an empty handler, so raising them never hits a null delegate.
        /// </summary>
        public event TaskComplete CompleteDelegate = delegate(System.Object resultObj) { return; };
        public event TaskComplete delegateTaskComplete = delegate(System.Object resultObj) { return; };
        /// <summary>
        /// 워커 쓰레드 시작
        /// </summary>
        public void run()
        {
            BackgroundWorker work = new BackgroundWorker();
            work.DoWork += new DoWorkEventHandler(worker);
            work.RunWorkerCompleted += new RunWorkerCompletedEventHandler(TaskWorkComplete);
            work.RunWorkerAsync();
        }
        /// <summary>
        /// BackgroundWorker raises this on the context that called run. If worker threw, the result
        /// becomes an SqliteResultTO carrying ERR_C_SQL. delegateTaskComplete then receives the
        /// result, and CompleteDelegate receives null, in that order.
        /// </summary>
        protected void TaskWorkComplete(Object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Logger.writeError("SqliteTask/TaskWorkComplete Command=" + mCommand + ", Exception msg - " + e.Error.Message);
                SqliteResultTO result = new SqliteResultTO();
                result.code = GOExCode.ERR_C_SQL;
                result.message = Resources.MSG_ERR_SQL;
                mResultObject = result;
            }
            delegateTaskComplete(mResultObject);
            CompleteDelegate(null);
        }

        public abstract void worker(object sender, System.ComponentModel.DoWorkEventArgs e);
    }
}
