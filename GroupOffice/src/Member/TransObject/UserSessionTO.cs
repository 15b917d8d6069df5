/*
 * Data-contract types for the user session response. UserSessionTO wraps a UserSessionData holding
 * the signed-in user's ids, name and company. It also holds a list of SessionCompanies, one per
 * company entry, each with its own site URL and user identifiers. Only members marked DataMember
 * take part in serialization, and their property names are the keys they map to.
 */
using GroupOffice.Common;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GroupOffice.Member.TransObject
{
    /// <summary>
    /// 로그인 사용자 세션 (URL_USER_SESSION): 사용자와 계열사 목록
    /// </summary>
    [DataContract]
    [Serializable]
    class UserSessionTO : BaseTransObject
    {
        [DataMember]
        public UserSessionData data { get; set; }
    }

    [DataContract]
    [Serializable]
    class UserSessionData
    {
        [DataMember]
        public string id { get; set; }
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string loginId { get; set; }
        [DataMember]
        public string repId { get; set; }
        [DataMember]
        public string companyId { get; set; }
        [DataMember]
        public string companyName { get; set; }
        /// <summary>
        /// Left null when the payload has no companies entry.
        /// </summary>
        [DataMember]
        public List<SessionCompanies> companies { get; set; }
    }

    [DataContract]
    [Serializable]
    class SessionCompanies
    {
        [DataMember]
        public string id { get; set; }
        [DataMember]
        public string companyName { get; set; }
        [DataMember]
        public string siteUrl { get; set; }
        [DataMember]
        public string userId { get; set; }
        [DataMember]
        public string userLoginId { get; set; }
        [DataMember]
        public string userUseOrg { get; set; }
        /// <summary>
        /// These flag-like values are kept as strings; this type does not interpret them.
        /// </summary>
        [DataMember]
        public string userPcMessengerAccessible { get; set; }
        [DataMember]
        public string groupDepth { get; set; }
    }
}
