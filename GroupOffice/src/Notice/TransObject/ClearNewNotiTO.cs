/*
 * Empty response contract for the "clear new notifications" PUT; only its inherited code and
 * message are read.
 */
using System;
using System.Runtime.Serialization;
using GroupOffice.Common;

namespace GroupOffice.Notice.TransObject
{
    [Serializable]
    [DataContract]
    public class ClearNewNotiTO : BaseTransObject
    {
    }
}
