/*
 * Holds one shared object that lazily supplies a single cookie container, so HTTP calls that use
 * it carry the same cookies from one request to the next.
 */
using System.Net;

namespace GroupOffice.Common
{
    // GOCommonLibrary's slice of GroupOffice's ApplicationCommonData (GroupOffice/src/Common/Common.cs): what ServerData uses
    class ApplicationCommonData
    {
        private static ApplicationCommonData instance;

        private CookieContainer cookieContainer = null;

        /// <summary>
        /// The first read creates the instance, and every later read returns that same object.
        /// </summary>
        public static ApplicationCommonData data
        {
            get
            {
                if (instance == null)
                {
                    instance = new ApplicationCommonData();
                }
                return instance;
            }
        }

        /// <summary>
        /// Created on first use and then reused, so cookies stored from earlier responses stay
        /// available to later requests.
        /// </summary>
        public CookieContainer CookieContainer
        {
            get
            {
                if (cookieContainer == null)
                {
                    cookieContainer = new CookieContainer();
                }
                return cookieContainer;
            }
        }
    }
}
