/*
 * Runs SqliteTask objects one at a time through a single shared queue. push enqueues a task and
 * starts it when none is running, and each task's completion starts the next, clearing IsActivated
 * once the queue is empty.
 */
using System.Collections.Generic;
using GroupOffice.Util;

namespace GroupOffice.Common.Sqlite
{
    internal class SqliteTaskMgt
    {
        private static SqliteTaskMgt Instance;
        private Queue<SqliteTask> mQueue = new Queue<SqliteTask>();
        private readonly object _locker = new object();
        private bool IsActivated;

        /// <summary>
        /// Created lazily on first call; every caller shares this one queue.
        /// </summary>
        public static SqliteTaskMgt getInstance()
        {
            if (Instance == null)
                Instance = new SqliteTaskMgt();
            return Instance;
        }

        public void push(SqliteTask task)
        {
            mQueue.Enqueue(task);

            lock (_locker)
            {
                if (!IsActivated)
                    startNext();
            }
        }

        private void startNext()
        {
            SqliteTask task;

            if (mQueue.Count > 0)
            {
                task = mQueue.Dequeue();
                SqliteTask.TaskComplete next = null;
                next =
                (obj) =>
                {
                    task.CompleteDelegate -= next; // a task pushed again (LoginWorker reuses one) starts the next once
                    startNext();
                };
                task.CompleteDelegate += next;
                task.run();
                IsActivated = true;
            }
            else
            {
                // An empty queue marks the manager idle, so the next push starts its task at once.
                IsActivated = false;
            }
        }
    }
}
