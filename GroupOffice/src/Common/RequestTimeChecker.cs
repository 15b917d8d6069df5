/*
 * Keeps one RequestTimeChecker per string key, each holding the time it was last reset and a
 * stored result object. The factory is a lazily created singleton whose Hashtable creates a
 * checker on the first lookup of each key.
 */
using System;
using System.Collections;

namespace GroupOffice.Common
{
    public class RequstTimeCheckerFactory
    {
        public static RequstTimeCheckerFactory instance = null;
        private Hashtable map { get; set; }

        private RequstTimeCheckerFactory()
        {
        }

        public static RequstTimeCheckerFactory getInstance()
        {
            if (instance == null)
            {
                instance = new RequstTimeCheckerFactory();
                instance.map = new Hashtable();
            }

            return instance;
        }

        public RequestTimeChecker getChecker(string key)
        {
            // A Hashtable indexer returns null for a missing key, which triggers creation; later
            // calls with that key get the same instance.
            RequestTimeChecker checker = (RequestTimeChecker)map[key];
            if (checker == null)
            {
                checker = new RequestTimeChecker();
                map.Add(key, checker);
            }

            return checker;
        }
    }

    public class RequestTimeChecker
    {
        public double GetLastAccessDiffSec()
        {
            return DateTime.Now.Subtract(lastAccessTime).TotalSeconds;
        }

        public DateTime GetLastedAccessTime()
        {
            return lastAccessTime;
        }

        /// <summary>
        /// Starts at 1 January 1970, so GetLastAccessDiffSec returns a very large value until
        /// ResetLastedTime is first called.
        /// </summary>
        private DateTime lastAccessTime = Convert.ToDateTime("01/01/1970");

        private object lastResultObject = null;

        public void SetLastedResultObject(object obj)
        {
            lastResultObject = obj;
        }

        public object GetLastedResultObject()
        {
            return lastResultObject;
        }

        public void ResetLastedTime()
        {
            lastAccessTime = DateTime.Now;
        }
    }
}
