using System;
using System.Runtime.Serialization;

namespace GroupOffice.Common.Server
{
    /// <summary>
    /// Result of ServerData.DownloadFile: code SUCCESS once the file is written, else the server's error reply.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DownloadFileTO : BaseTransObject
    {
    }
}
