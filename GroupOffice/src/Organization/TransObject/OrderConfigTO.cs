/*
 * Response carrying an ordering setting wrapped in data: a use value and the list of orderItems,
 * all typed as strings.
 */
using GroupOffice.Common;
using System;
using System.Runtime.Serialization;

namespace GroupOffice.Organization.TransObject
{
    [DataContract]
    [Serializable]
    class OrderConfigTO : BaseTransObject
    {
        [DataMember]
        public OrderConfigData data { get; set; }
    }

    [DataContract]
    [Serializable]
    public class OrderConfigData
    {
        [DataMember]
        public System.String use { get; set; }
        [DataMember]
        public System.Collections.Generic.List<System.String> orderItems { get; set; }
    }
}
