/*
 * Data contracts for the relation response: each RelationData entry ties an id and root to its
 * list of departments and its list of department member records, plus sort fields. ExtParameter
 * travels beside the list and holds the sort order used last. All values, including ids, sort
 * orders and timestamps, are strings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GroupOffice.Organization.TransObject
{
    [DataContract]
    [Serializable]
    class ExtParameter
    {
        [DataMember]
        public List<string> orderItems { get; set; }	// 마지막 사용했던 정렬 순서
    }


    [DataContract]
    [Serializable]
    class RelationData
    {
        [DataMember]
        public string id { get; set; }
        [DataMember]
        public string root { get; set; }
        [DataMember]
        public string sortFlag { get; set; }
        [DataMember]
        public List<DeptsData> depts { get; set; }
        [DataMember]
        public List<DeptMembersData> deptMembers { get; set; }
        [DataMember]
        public string sortOrder { get; set; }
    }

    /// <summary>
    /// Same fields as DepartmentData except that searchName is absent and sortFlag is added.
    /// </summary>
    [DataContract]
    [Serializable]
    class DeptsData
    {
        [DataMember]
        public string id { get; set; }
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string sortOrder { get; set; }
        [DataMember]
        public string email { get; set; }
        [DataMember]
        public string sortFlag { get; set; }
        [DataMember]
        public string updatedAt { get; set; }
        [DataMember]
        public string deletedAt { get; set; }
        [DataMember]
        public string createdAt { get; set; }
    }

    /// <summary>
    /// One member record inside a department; position and duty each come as an id plus a display
    /// name, and userId identifies the member.
    /// </summary>
    [DataContract]
    [Serializable]
    class DeptMembersData
    {
        [DataMember]
        public string id { get; set; }
        [DataMember]
        public string userId { get; set; }
        [DataMember]
        public string positionId { get; set; }
        [DataMember]
        public string positionName { get; set; }
        [DataMember]
        public string dutyId { get; set; }
        [DataMember]
        public string dutyName { get; set; }
        [DataMember]
        public string sortOrder { get; set; }
        [DataMember]
        public string memberType { get; set; }
        [DataMember]
        public string updatedAt { get; set; }
        [DataMember]
        public string deletedAt { get; set; }
        [DataMember]
        public string createdAt { get; set; }
    }
}
