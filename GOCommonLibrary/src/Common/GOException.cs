/*
 * An exception that carries a result code next to its message, so handlers can branch on GoCode;
 * GoMessage holds the same text as Message.
 */
using System;

namespace GroupOffice.Common
{
    public class GOException : Exception
    {
        public string GoCode { get; set; }
        public string GoMessage { get; set; }

        public GOException(string code, string message) : base(message)
        {
            GoCode = code;
            GoMessage = message;
        }

        /// <summary>
        /// Also keeps the underlying exception as InnerException.
        /// </summary>
        public GOException(string code, string message, Exception inner) : base(message, inner)
        {
            GoCode = code;
            GoMessage = message;
        }
    }
}
