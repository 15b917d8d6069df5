/*
 * Data contract for a user group list response, whose data holds one entry per group with id,
 * code, name and codeType strings.
 */
using GroupOffice.Common;
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace GroupOffice.AlimTalk.TransObject
{

    [Serializable]
    [DataContract]
    class UserGroupListTO : BaseTransObject
    {
        [DataMember]
        public List<UserGroupData> data { get; set; }
    }

    [Serializable]
    [DataContract]
    class UserGroupData
    {
        [DataMember]
        public string id { get; set; }
        [DataMember]
        public string code { get; set; }
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string codeType { get; set; }
    }
}
