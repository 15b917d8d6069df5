/*
 * Data contract classes for the detail response of a single message. The envelope inherited from
 * BaseTransObject carries a data payload with the sender, text, creation time and read counts. It
 * also carries an accessTarget whose node list names the recipients. Every value, including the
 * counts, arrives as a string.
 */
using GroupOffice.Common;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GroupOffice.AlimTalk.TransObject
{
    [Serializable]
    [DataContract]
    class AlimTalkDetailTO : BaseTransObject
    {
        [DataMember]
        public AlimTalkDetailData data { get; set; }
    }

    [Serializable]
    [DataContract]
    class AlimTalkDetailData
    {
        [DataMember]
        public string messageId { get; set; }
        [DataMember]
        public string sendUserName { get; set; }
        [DataMember]
        public string sendUserSeq { get; set; }
        [DataMember]
        public string userImage { get; set; }
        [DataMember]
        public string companyId { get; set; }
        [DataMember]
        public string createdAt { get; set; }
        [DataMember]
        public string message { get; set; }
        [DataMember]
        public string allCompany { get; set; }
        [DataMember]
        public string recipientCount { get; set; }
        [DataMember]
        public string confirmCount { get; set; }
        /// <summary>
        /// Holds the recipient nodes; its nodes list is what
        /// CircleData.convertCircleTOToCircleViewModel turns back into view models.
        /// </summary>
        [DataMember]
        public NodesData accessTarget { get; set; }
    }

    [Serializable]
    [DataContract]
    class NodesData
    {
        [DataMember]
        public List<NodeData> nodes { get; set; }
    }

    [Serializable]
    [DataContract]
    class NodeData
    {
        [DataMember]
        public string nodeId { get; set; }
        /// <summary>
        /// Compared against NodeType member names such as department or user when the node is
        /// mapped back to a view model.
        /// </summary>
        [DataMember]
        public string nodeType { get; set; }
        [DataMember]
        public string nodeDeptId { get; set; }
        [DataMember]
        public string nodeDeptName { get; set; }
        [DataMember]
        public string nodeCompanyId { get; set; }
        [DataMember]
        public string nodeCompanyName { get; set; }
        [DataMember]
        public string nodeValue { get; set; }
    }
}
