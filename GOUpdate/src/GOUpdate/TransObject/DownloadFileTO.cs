/*
 * Download result object that carries only BaseTransObject's fields.
 */
using System;
using GroupOffice.Common;
using System.Runtime.Serialization;


namespace GOUpdate.TransObject
{
    [DataContract, Serializable()]
    class DownloadFileTO : BaseTransObject
    {
    }
}
