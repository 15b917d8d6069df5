/*
 * Data contract for one department record in the department list response; every field, including
 * sortOrder and the three timestamps, is a string, so any number or date must be parsed by the
 * consumer.
 */
using System;
using System.Runtime.Serialization;

namespace GroupOffice.Organization.TransObject
{
    [DataContract]
    [Serializable]
    class DepartmentData
    {
        [DataMember]
        public string id { get; set; }
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string searchName { get; set; }
        [DataMember]
        public string email { get; set; }
        [DataMember]
        public string sortOrder { get; set; }
        [DataMember]
        public string updatedAt { get; set; }
        [DataMember]
        public string deletedAt { get; set; }
        [DataMember]
        public string createdAt { get; set; }
    }
}
