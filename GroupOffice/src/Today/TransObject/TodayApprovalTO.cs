/*
 * Data contract for Today approval items: a list of approval entries plus a page object whose
 * total is sent apart from the list. Members without an explicit Name serialize under their
 * property names, so renaming a property changes the key it maps to.
 */
using GroupOffice.Common;
using System.Runtime.Serialization;
using System;
using System.Collections.Generic;

namespace GroupOffice.Today.TransObject
{
    [Serializable]
    [DataContract]
    class TodayApprovalTO : TodayEntityTO
    {
        [DataMember]
        public List<TodayApprovalEntity> data { set; get; }
        [DataMember]
        public PageEntity page { set; get; }
    }

    [Serializable]
    [DataContract]
    class PageEntity
    {
        /// <summary>
        /// Not computed from data, so it need not equal data.Count.
        /// </summary>
        [DataMember]
        public int total { set; get; }
    }

    [Serializable]
    [DataContract]
    class TodayApprovalEntity
    {
        [DataMember]
        public int id { set; get; }
        [DataMember]
        public string createdAt { set; get; }
        [DataMember]
        public string documentId { set; get; }
        [DataMember]
        public string formName { set; get; }
        [DataMember]
        public string title { set; get; }
        [DataMember]
        public int drafterId { set; get; }
        [DataMember]
        public string drafterName { set; get; }
        [DataMember]
        public string drafterPositionName { set; get; }
        [DataMember]
        public String draftedAt { set; get; }
        [DataMember]
        public string latestActivityCompletedAt { set; get; }
        [DataMember]
        public string thumnail { set; get; }
        [DataMember]
        public string apprStatusName { set; get; }
    }

}
