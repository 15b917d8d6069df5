/*
 * Data contract for Today reports. Each report entry nests its reporter, department, series and
 * folder as objects, and the department nests an additions object with names per language. All
 * members serialize under their property names, and timestamps such as createdAt, updatedAt and
 * closedAt stay strings. A member absent from the input keeps its default, so a missing int reads
 * as 0 and a missing object as null.
 */
using GroupOffice.Common;
using System.Runtime.Serialization;
using System;
using System.Collections.Generic;

namespace GroupOffice.Today.TransObject
{
    [Serializable]
    [DataContract]
    class TodayReportTO : TodayEntityTO
    {
        [DataMember]
        public List<TodayReportEntity> data { set; get; }
    }

    [Serializable]
    [DataContract]
    class TodayReportEntity
    {
        [DataMember]
        public string id { set; get; }
        [DataMember]
        public string createdAt { set; get; }
        [DataMember]
        public string updatedAt { set; get; }
        [DataMember]
        public string closedAt { set; get; }
        [DataMember]
        public string contentType { set; get; }
        [DataMember]
        public string status { set; get; }
        /// <summary>
        /// Comment count of the report entry itself; SeriesEntity carries its own commentCount as
        /// well.
        /// </summary>
        [DataMember]
        public int commentCount { set; get; }
        [DataMember]
        public ReportEntity reporter { set; get; }
        [DataMember]
        public DepartmentEntity department { set; get; }
        [DataMember]
        public SeriesEntity series { set; get; }
        [DataMember]
        public FolderEntity folder { set; get; }
        [DataMember]
        public bool tempExist { set; get; }
    }
    
    /// <summary>
    /// Folder object nested in a report entry; its counts, status and option strings are kept as
    /// sent, with no checks here.
    /// </summary>
    [Serializable]
    [DataContract]
    class FolderEntity
    {
        [DataMember]
        public string name { set; get; }
        [DataMember]
        public string description { set; get; }
        [DataMember]
        public bool formFlag { set; get; }
        [DataMember]
        public int totalCount { set; get; }
        [DataMember]
        public int totalSeries { set; get; }
        [DataMember]
        public string type { set; get; }
        [DataMember]
        public string publicOption { set; get; }
        [DataMember]
        public string status { set; get; }
        [DataMember]
        public bool favorite { set; get; }
        [DataMember]
        public int attachSize { set; get; }
        [DataMember]
        public bool newReport { set; get; }
    }

    /// <summary>
    /// Series object nested in a report entry; prevSeriesId and nextSeriesId are plain ints, so a
    /// neighbour id the input omits reads as 0.
    /// </summary>
    [Serializable]
    [DataContract]
    class SeriesEntity
    {
        [DataMember]
        public int id { set; get; }
        [DataMember]
        public int series { set; get; }
        [DataMember]
        public string closedAt { set; get; }
        [DataMember]
        public int totalSeries { set; get; }
        [DataMember]
        public int logCount { set; get; }
        [DataMember]
        public int commentCount { set; get; }
        [DataMember]
        public int prevSeriesId { set; get; }
        [DataMember]
        public int nextSeriesId { set; get; }
        [DataMember]
        public int donesCount { set; get; }
        [DataMember]
        public int undonesCount { set; get; }
        [DataMember]
        public int exclusionCount { set; get; }
        [DataMember]
        public bool isNew { set; get; }
    }

    /// <summary>
    /// Type of the reporter member of a report entry; email and originalEmail are separate members
    /// carried side by side.
    /// </summary>
    [Serializable]
    [DataContract]
    class ReportEntity
    {
        [DataMember]
        public int id { set; get; }
        [DataMember]
        public string loginId { set; get; }
        [DataMember]
        public string name { set; get; }
        [DataMember]
        public string email { set; get; }
        [DataMember]
        public string originalEmail { set; get; }
        [DataMember]
        public string position { set; get; }
        [DataMember]
        public string thumbnail { set; get; }
        [DataMember]
        public string status { set; get; }
        [DataMember]
        public string employeeNumber { set; get; }
    }
    /// <summary>
    /// Department nested in a report entry; parentId, parentCode, depth and sortOrder are plain
    /// values, and nothing in these types links one department to another.
    /// </summary>
    [Serializable]
    [DataContract]
    class DepartmentEntity
    {
        [DataMember]
        public int id { set; get; }
        [DataMember]
        public string name { set; get; }
        [DataMember]
        public string code { set; get; }
        [DataMember]
        public string email { set; get; }
        [DataMember]
        public string emailId { set; get; }
        [DataMember]
        public int memberCount { set; get; }
        [DataMember]
        public int childrenCount { set; get; }
        [DataMember]
        public int parentId { set; get; }
        [DataMember]
        public string parentCode { set; get; }
        [DataMember]
        public int sortOrder { set; get; }
        [DataMember]
        public int depth { set; get; }
        [DataMember]
        public string deptAlias { set; get; }
        [DataMember]
        public bool deletedDept { set; get; }
        [DataMember]
        public bool sortFlag { set; get; }
        [DataMember]
        public AdditionsEntity additions { set; get; }
    }

    /// <summary>
    /// Names of a department per language, in the same five languages that GetLocalViewName chooses
    /// among for menus.
    /// </summary>
    [Serializable]
    [DataContract]
    class AdditionsEntity
    {
        [DataMember]
        public string enName { set; get; }
        [DataMember]
        public string zhcnName { set; get; }
        [DataMember]
        public string jpName { set; get; }
        [DataMember]
        public string koName { set; get; }
        [DataMember]
        public string zhtwName { set; get; }
    }

}
