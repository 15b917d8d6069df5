/*
 * Data contract for one user record in the user list response, covering contact numbers, position
 * and grade, personal dates, five custom fields and record timestamps. Every member is a string,
 * so dates, numbers and ids need parsing by the consumer.
 */
using System;
using System.Runtime.Serialization;

namespace GroupOffice.Organization.TransObject
{
    [DataContract]
    [Serializable]
    class UsersData
    {
        [DataMember]
        public string userId { get; set; }
        [DataMember]
        public string repId { get; set; }
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string searchName { get; set; }
        [DataMember]
        public string email { get; set; }
        /// <summary>
        /// position and grade come as display text, each paired with an id field.
        /// </summary>
        [DataMember]
        public string position { get; set; }
        [DataMember]
        public string positionId { get; set; }
        [DataMember]
        public string mobileNo { get; set; }
        [DataMember]
        public string thumbnail { get; set; }
        [DataMember]
        public string directTel { get; set; }
        [DataMember]
        public string repTel { get; set; }
        [DataMember]
        public string fax { get; set; }
        [DataMember]
        public string employeeNumber { get; set; }
        [DataMember]
        public string job { get; set; }
        [DataMember]
        public string selfInfo { get; set; }
        [DataMember]
        public string birthday { get; set; }
        [DataMember]
        public string anniversary { get; set; }
        [DataMember]
        public string grade { get; set; }
        [DataMember]
        public string gradeId { get; set; }
        /// <summary>
        /// customFieldA to customFieldE are plain string slots whose meaning is not defined by this
        /// type.
        /// </summary>
        [DataMember]
        public string customFieldA { get; set; }
        [DataMember]
        public string customFieldB { get; set; }
        [DataMember]
        public string customFieldC { get; set; }
        [DataMember]
        public string customFieldD { get; set; }
        [DataMember]
        public string customFieldE { get; set; }
        /// <summary>
        /// updatedAt, deletedAt and createdAt are strings, as in DepartmentData and DeptsData.
        /// </summary>
        [DataMember]
        public string updatedAt { get; set; }
        [DataMember]
        public string deletedAt { get; set; }
        [DataMember]
        public string createdAt { get; set; }
    }
}
