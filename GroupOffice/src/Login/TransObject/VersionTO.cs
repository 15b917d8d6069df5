/*
 * Models the version check exchange. The request sends a device type and a version string, and the
 * response wraps one VersionData record. VersionData describes a release (importance, message,
 * link and attached file details) and can also hold an updateList of further VersionData records,
 * so the type nests inside itself. Every type here is internal to its assembly.
 */
using GroupOffice.Common;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GroupOffice.Login.TransObject
{

    class VersionReqTO: BaseReqTransObject
    {
        public string deviceType { get; set; }

        public string version { get; set; }
    }

    [Serializable]
    [DataContract]
    class VersionTO : BaseTransObject
    {
        /// <summary>
        /// Names the importance text "urgent" so code can compare against a constant rather than a
        /// literal.
        /// </summary>
        public const string IMPORTANT_URGENT = "urgent";

        [DataMember]
        public VersionData data { get; set; }
    }

    [Serializable]
    [DataContract]
    class VersionData
    {
        /// <summary>
        /// Each entry is itself a VersionData and may carry its own updateList.
        /// </summary>
        [DataMember]
        public List<VersionData> updateList { get; set; }

        [DataMember]
        public string id { get; set; }

        /// <summary>
        /// Timestamps stay as strings; nothing here parses them.
        /// </summary>
        [DataMember]
        public string createdAt { get; set; }

        [DataMember]
        public string updatedAt { get; set; }

        [DataMember]
        public string deviceType { get; set; }

        [DataMember]
        public string marketType { get; set; }

        [DataMember]
        public string importance { get; set; }

        [DataMember]
        public string version { get; set; }

        [DataMember]
        public string updateMessage { get; set; }

        [DataMember]
        public string note { get; set; }

        [DataMember]
        public string linkUrl { get; set; }

        [DataMember]
        public VersionAttachData deviceVersionAttach { get; set; }
    }

    [Serializable]
    [DataContract]
    class VersionAttachData
    {
        [DataMember]
        public string id { get; set; }

        [DataMember]
        public string createdAt { get; set; }

        [DataMember]
        public string name { get; set; }

        /// <summary>
        /// The property name is the serialized member name, so correcting its spelling would change
        /// the name that data-contract serialization looks for.
        /// </summary>
        [DataMember]
        public string extention { get; set; }

        /// <summary>
        /// The size is kept as text and is not parsed into a number here.
        /// </summary>
        [DataMember]
        public string size { get; set; }
    }
}
