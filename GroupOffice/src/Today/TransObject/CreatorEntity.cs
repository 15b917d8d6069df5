/*
 * Data contract for the person who created an item: numeric id, login id, name, position and
 * thumbnail, all settable and marked for serialization.
 */
using GroupOffice.Util;
using System;
using System.Runtime.Serialization;

namespace GroupOffice.Today.TransObject
{
    [DataContract]
    [Serializable]
    public class CreatorEntity {
        [DataMember]
        public int id { get; set; }
        [DataMember]
        public string loginId { get; set; }
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string position { get; set; }
        [DataMember]
        public string thumbnail { get; set; }
    }
}
