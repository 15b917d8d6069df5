/*
 * Data contract for Today mail. Unlike the other Today payloads, data here is one object that
 * holds a dormant flag and the message list, not a list itself.
 */
using GroupOffice.Common;
using System.Runtime.Serialization;
using System;
using System.Collections.Generic;

namespace GroupOffice.Today.TransObject
{
    [Serializable]
    [DataContract]
    class TodayMailTO : TodayEntityTO
    {
        [DataMember]
        public TodayMailEntity data { set; get; }
    }

    [Serializable]
    [DataContract]
    public class TodayMailEntity
    {
        [DataMember]
        public bool dormant { set; get; }
        [DataMember]
        public List<TodayMailMessageEntity> messageList { set; get; }
    }
    [Serializable]
    [DataContract]
    public class TodayMailMessageEntity
    {
        [DataMember]
        public string id { set; get; }
        /// <summary>
        /// dateUtc and date are both kept as strings, so the reader decides which one to show and
        /// how to parse it.
        /// </summary>
        [DataMember]
        public string dateUtc { set; get; }
        [DataMember]
        public string preview { set; get; }
        [DataMember]
        public string subject { set; get; }
        [DataMember]
        public string name { set; get; }
        [DataMember]
        public string folderName { set; get; }
        [DataMember]
        public string folderFullName { set; get; }
        [DataMember]
        public bool seen { set; get; }
        [DataMember]
        public string date { set; get; }
    }
}
