/*
 * Data contract for Today tasks. Each task nests a StatusEntity and a creator, and lists its
 * assignees as CreatorEntity objects of the same type as the creator. Members serialize under
 * their property names, and dueDate stays a string.
 */
using GroupOffice.Common;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System;

namespace GroupOffice.Today.TransObject
{
    [Serializable]
    [DataContract]
    class TodayTaskTO : TodayEntityTO
    {
        [DataMember]
        public List<TodayTaskEntity> data { set; get; }

    }

    [Serializable]
    [DataContract]
    class TodayTaskEntity
    {
        [DataMember]
        public string id { set; get; }
        [DataMember]
        public string createdAt { set; get; }
        [DataMember]
        public int folderId { set; get; }
        [DataMember]
        public string folderName { set; get; }
        [DataMember]
        public CreatorEntity creator { set; get; }
        [DataMember]
        public string deptName { set; get; }
        [DataMember]
        public string name { set; get; }
        [DataMember]
        public bool privateTask { set; get; }
        [DataMember]
        public string dueDate { set; get; }
        [DataMember]
        public StatusEntity status { set; get; }
        [DataMember]
        public int activityCount { set; get; }
        /// <summary>
        /// Can be null rather than empty when the input omits it, since a missing member keeps its
        /// default.
        /// </summary>
        [DataMember]
        public List<CreatorEntity> assignees { set; get; }
        [DataMember]
        public bool delay { set; get; }
    }


    /// <summary>
    /// Task status; start, end and doing come as three separate booleans alongside id, name and
    /// count.
    /// </summary>
    [Serializable]
    [DataContract]
    class StatusEntity
    {
        [DataMember]
        public int id { set; get; }
        [DataMember]
        public string name { set; get; }
        [DataMember]
        public bool start { set; get; }
        [DataMember]
        public bool end { set; get; }
        [DataMember]
        public bool doing { set; get; }
        [DataMember]
        public int count { set; get; }
    }
}
