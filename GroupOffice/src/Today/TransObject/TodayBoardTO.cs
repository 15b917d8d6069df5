/*
 * Data contract for Today board posts. Each post nests its board master owner and its writer as
 * objects. Every member uses its property name as the serialized key, and a member missing from
 * the input keeps its default value.
 */
using GroupOffice.Common;
using System.Runtime.Serialization;
using System;
using System.Collections.Generic;

namespace GroupOffice.Today.TransObject
{
    [Serializable]
    [DataContract]
    class TodayBoardTO : TodayEntityTO
    {
        [DataMember]
        public List<TodayBoardEntity> data { set; get; }

    }

    [Serializable]
    [DataContract]
    public class TodayBoardEntity
    {
        /// <summary>
        /// The post id is a string, while boardId and the nested owner and writer ids are ints.
        /// </summary>
        [DataMember]
        public string id { set; get; }
        [DataMember]
        public string createdAt { set; get; }
        [DataMember]
        public int boardId { set; get; }
        [DataMember]
        public string boardName { set; get; }
        [DataMember]
        public BoardMasterEntity boardMasterOwner { set; get; }
        [DataMember]
        public WriterEntity writer { set; get; }
        [DataMember]
        public string summary { set; get; }
        [DataMember]
        public string title { set; get; }
        [DataMember]
        public bool stickable { set; get; }
    }
    [Serializable]
    [DataContract]
    public class BoardMasterEntity
    {
        [DataMember]
        public int id { set; get; }
        [DataMember]
        public int ownerId { set; get; }
        [DataMember]
        public string ownerInfo { set; get; }
    }
    [Serializable]
    [DataContract]
    public class WriterEntity
    {
        [DataMember]
        public int id { set; get; }
        [DataMember]
        public string name { set; get; }
        [DataMember]
        public string positionName { set; get; }
        [DataMember]
        public string thumbSmall { set; get; }
    }
}
