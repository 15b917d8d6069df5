/*
 * Data contract for Today surveys. Each entry has string id, title, start and end times and two
 * status strings, plus a creator object; absent members keep their defaults.
 */
using GroupOffice.Common;
using System.Runtime.Serialization;
using System;
using System.Collections.Generic;

namespace GroupOffice.Today.TransObject
{
    [Serializable]
    [DataContract]
    class TodaySurveyTO : TodayEntityTO
    {
        [DataMember]
        public List<TodaySurvayEntity> data { set; get; }
    }

    [Serializable]
    [DataContract]
    public class TodaySurvayEntity
    {
        [DataMember]
        public string id { set; get; }
        [DataMember]
        public string title { set; get; }
        [DataMember]
        public string startTime { set; get; }
        [DataMember]
        public string endTime { set; get; }
        [DataMember]
        public string status { set; get; }
        /// <summary>
        /// Sent apart from status, so the two can differ for the same survey.
        /// </summary>
        [DataMember]
        public string responseStatus { set; get; }
        [DataMember]
        public CreatorEntity creator { set; get; }
    }
}
