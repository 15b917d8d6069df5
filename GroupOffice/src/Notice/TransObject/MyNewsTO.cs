/*
 * Response contract for the "my news" summary, with all counts kept as strings. NoticePage passes
 * the whole object to MainPage and parses newNotiCount with TryParse, so a value that is not
 * numeric skips the server reset.
 */
using System;
using System.Runtime.Serialization;
using GroupOffice.Common;

namespace GroupOffice.Notice.TransObject
{
    [Serializable]
    [DataContract]
    public class MyNewsTO : BaseTransObject
    {
        [DataMember]
        public MyNewsData data { get; set; }
    }

    [Serializable]
    [DataContract]
    public class MyNewsData
    {
        [DataMember]
        public string publishedAt { get; set; }

        [DataMember]
        public string unreadNotiCount { get; set; }

        [DataMember]
        public string unreadChatMessageCount { get; set; }

        [DataMember]
        public string newNotiCount { get; set; }
    }
}
