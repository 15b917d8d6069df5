using System;
using System.Runtime.Serialization;

namespace GroupOffice.Common.Server
{
    /// <summary>
    /// Reply to ServerData.UploadFile: the id of the stored file and its thumbnail path.
    /// </summary>
    [Serializable]
    [DataContract]
    public class UploadFileTO : BaseTransObject
    {
        /// <summary>
        /// When the reply is not a stream, ServerData returns the passed-in object with only code
        /// set. In that case data stays as the caller left it.
        /// </summary>
        [DataMember]
        public UploadFileData data { get; set; }
    }

    [Serializable]
    [DataContract]
    public class UploadFileData
    {
        /// <summary>
        /// Kept as the string sent in the reply; it is not parsed here.
        /// </summary>
        [DataMember]
        public string id { get; set; }
        [DataMember]
        public string thumbnail { get; set; }
    }
}
