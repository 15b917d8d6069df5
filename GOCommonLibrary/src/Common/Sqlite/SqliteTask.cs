/*
 * Base for database work run on a BackgroundWorker. A subclass implements worker and run starts
 * it. On completion the result goes to delegateTaskComplete and then CompleteDelegate, which
 * SqliteTaskMgt uses to start the next queued task.
 */
using System;
using System.Collections;
using System.ComponentModel;
using GroupOffice.Util;

namespace GroupOffice.Common.Sqlite
{
    internal 
    abstract class SqliteTask
    {
        public delegate void TaskComplete(Object resultObj);
        public event TaskComplete CompleteDelegate;
        public event TaskComplete delegateTaskComplete;


        protected int mCommand;
        protected Hashtable mParamMap = new Hashtable();
        protected object mResultObject;

        /// <summary>
        /// A new worker is created per call, so the same task object can be run again after it
        /// completes.
        /// </summary>
        public void run()
        {
            BackgroundWorker sqliteWorker = new BackgroundWorker();

            // what to do in the background thread
            sqliteWorker.DoWork += new DoWorkEventHandler(worker);
            // what to do when worker completes its task (notify the user)
            sqliteWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(TaskWorkComplete);
            sqliteWorker.RunWorkerAsync();
        }

        public abstract void worker(object sender, DoWorkEventArgs e);

        /// <summary>
        /// Both events are invoked without a null check, so each needs a subscriber before run, and
        /// the result handler runs before CompleteDelegate advances the queue. An exception thrown
        /// in worker replaces mResultObject with an ERR_C_SQL result carrying its message.
        /// </summary>
        protected void TaskWorkComplete(object sender, RunWorkerCompletedEventArgs e)
        {
           if (e.Error != null)
           {
               Logger.writeError("SqliteTask/TaskWorkComplete Command=" + mCommand + ", Exception msg - " + e.Error.Message);
               SqliteResultTO result = new SqliteResultTO();
               result.code = GOExCode.ERR_C_SQL;
               result.message = e.Error.Message;
               mResultObject = result;
           }
           delegateTaskComplete(mResultObject);
           CompleteDelegate(null);
        } 
        
    }

        public class SqliteResultTO
    {
        public string code
            {
                get;
                set;
            }

        public string message
        {
            get;
            set;
        }

        public object obj
        {
            get;
            set;
        }
    }
}
