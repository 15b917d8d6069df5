/*
 * Relation list response: a date, a page of RelationData, PageData for paging, and an ExtParameter
 * with the sort order of items used last.
 */
using GroupOffice.Common;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GroupOffice.Organization.TransObject
{
    [DataContract]
    [Serializable]
    class RelationTO : BaseTransObject
    {
        [DataMember]
        public string date { get; set; }
        [DataMember]
        public List<RelationData> data { get; set; }
        [DataMember]
        public PageData page { get; set; }
        [DataMember]
        public ExtParameter extParameter { get; set; }
    }
}
