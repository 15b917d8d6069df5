/*
 * Data contracts for the notification list response. Each NoticeData row carries sender, company,
 * message, link and time strings, and PageData supplies the lastPage flag used for paging.
 */
using GroupOffice.Common;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GroupOffice.Notice.TransObject
{
    [Serializable]
    [DataContract]
    class NoticeTO : BaseTransObject
    {
        [DataMember]
        public List<NoticeData> data { get; set; }
        /// <summary>
        /// NoticePage reads page.lastPage and continues paging only while it equals "false".
        /// </summary>
        [DataMember]
        public PageData page { get; set; }
    }

    [Serializable]
    [DataContract]
    class NoticeData
    {
        [DataMember]
        public String id { get; set; }
        [DataMember]
        public String sender { get; set; }
        [DataMember]
        public String companyId { get; set; }
        [DataMember]
        public String profile { get; set; }
        [DataMember]
        public String message { get; set; }
        [DataMember]
        public String createdAt { get; set; }
        [DataMember]
        public String readAt { get; set; }
        [DataMember]
        public String linkUrl { get; set; }
    }

    /// <summary>
    /// Response for the notification count request, which carries the count as one string.
    /// </summary>
    [Serializable]
    [DataContract]
    class NoticeCountTO : BaseTransObject
    {
        [DataMember]
        public String data { get; set; }
    }
}
