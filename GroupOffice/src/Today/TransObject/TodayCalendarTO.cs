/*
 * Data contract for Today calendar events. Each event holds its summary, start, end and timeType
 * as strings, so any time parsing is left to the caller.
 */
using GroupOffice.Common;
using System.Runtime.Serialization;
using System;
using System.Collections.Generic;

namespace GroupOffice.Today.TransObject
{
    [Serializable]
    [DataContract]
    class TodayCalendarTO : TodayEntityTO
    {
        [DataMember]
        public List<TodayCalenderEntity> data { set; get; }
    }

    [Serializable]
    [DataContract]
    class TodayCalenderEntity
    {
        [DataMember]
        public string id { set; get; }
        [DataMember]
        public int calendarId { set; get; }
        [DataMember]
        public string summary { set; get; }
        [DataMember]
        public string startTime { set; get; }
        [DataMember]
        public string endTime { set; get; }
        [DataMember]
        public string timeType { set; get; }
    }
}
