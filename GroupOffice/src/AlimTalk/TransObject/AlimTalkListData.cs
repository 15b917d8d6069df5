/*
 * Data contract for one row of a message list: sender, text, message type, timestamp, read counts
 * and company fields, all carried as plain strings.
 */
using System;
using System.Runtime.Serialization;

namespace GroupOffice.AlimTalk.TransObject
{
    [Serializable]
    [DataContract]
    public class AlimTalkListData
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
        public string createdAt { get; set; }
        [DataMember]
        public string message { get; set; }
        [DataMember]
        public string messageType { get; set; }
        /// <summary>
        /// Counts stay strings here, so any arithmetic or ordering on them needs a parse first.
        /// </summary>
        [DataMember]
        public string recipientCount { get; set; }
        [DataMember]
        public string confirmCount { get; set; }
        [DataMember]
        public string companyTarget { get; set; }
        [DataMember]
        public string companyId { get; set; }
    }
}
