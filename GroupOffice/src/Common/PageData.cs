using System.Runtime.Serialization;

namespace GroupOffice.Common
{
    /// <summary>
    /// The "page" part of a paged server reply (and request).
    /// </summary>
    [DataContract]
    public class PageData
    {
        /// <summary>
        /// All four values are carried as strings, so any arithmetic on them needs parsing first.
        /// </summary>
        [DataMember]
        public string page { get; set; }
        [DataMember]
        public string offset { get; set; }
        [DataMember]
        public string total { get; set; }
        [DataMember]
        public string lastPage { get; set; }
    }
}
