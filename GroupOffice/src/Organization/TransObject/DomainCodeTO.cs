/*
 * Response holding one company's code tables for positions, grades and duties, each a list of
 * DomainCodeData entries with id, code, name and codeType, all strings.
 */
using GroupOffice.Common;
using System;
using System.Runtime.Serialization;

namespace GroupOffice.Organization.TransObject
{
    /// <summary>
    /// Wraps a single DomainCode object in data rather than a list, so one response covers one
    /// company.
    /// </summary>
    [DataContract]
    [Serializable]
    class DomainCodesTO : BaseTransObject
    {
        [DataMember]
        public DomainCode data { get; set; }
    }

    [DataContract]
    [Serializable]
    public class DomainCode
    {
        /// <summary>
        /// 계열사아이디
        /// </summary>
        [DataMember]
        public string companyId { get; set; }
        /// <summary>
        /// 직위 - >grade
        /// </summary>
        [DataMember]
        public System.Collections.Generic.List<DomainCodeData> positions { get; set; }
        /// <summary>
        /// 직급-> position
        /// </summary>
        [DataMember]
        public System.Collections.Generic.List<DomainCodeData> grades { get; set; }
        /// <summary>
        /// 직책 -> duty
        /// </summary>
        [DataMember]
        public System.Collections.Generic.List<DomainCodeData> duties { get; set; }
    }

    /// <summary>
    /// One entry of a position, grade or duty table.
    /// </summary>
    [DataContract]
    [Serializable]
    public class DomainCodeData
    {
        [DataMember]
        public System.String id { get; set; }
        [DataMember]
        public System.String code { get; set; }
        [DataMember]
        public System.String name { get; set; }
        [DataMember]
        public System.String codeType { get; set; }
        /// <summary>
        /// Builds a one-line text of all four fields, e.g. id 1, code A, name B and codeType C give
        /// "id=1, code=A, name=B, codeType=C"; a null field shows as nothing after its "=" because
        /// string concatenation treats null as empty.
        /// </summary>
        public string toStringDis()
        {
            return "id=" + this.id + ", code=" + this.code + ", name=" + this.name
                + ", codeType=" + this.codeType;
        }
    }
}
