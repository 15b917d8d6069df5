/*
 * Data contracts for the home-menu response. HomeMenuTO carries a MenuConfigModel whose list holds
 * one MobileMenu per configured menu entry. TodayMgt uses the list's order to lay out the Today
 * cards, and each entry's appName and url to route requests and clicks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GroupOffice.Common;

namespace GroupOffice.Today
{
    [DataContract]
    [Serializable]
    class HomeMenuTO : BaseTransObject
    {
        [DataMember]
        public MenuConfigModel data { get; set; }
    }

    [DataContract]
    [Serializable]
    public class MenuConfigModel
    {
        [DataMember]
        public List<MobileMenu> menuConfigModel { get; set; }
    }

    [DataContract]
    [Serializable]
    public class MobileMenu {
        [DataMember]
        public string id { get; set;}
        [DataMember]
        public string createdAt { get; set;}
        [DataMember]
        public string updatedAt { get; set;}
        [DataMember]
        public string koName { get; set;}
        [DataMember]
        public string enName { get; set;}
        [DataMember]
        public string jpName { get; set;}
        [DataMember]
        public string zhcnName { get; set;}
        [DataMember]
        public string zhtwName { get; set;}
        [DataMember]
        public string name { get; set;}
        [DataMember]
        public string url { get; set;}
        [DataMember]
        public string location { get; set;}
        [DataMember]
        public string status { get; set;}
        [DataMember]
        public string systemMenu { get; set;}
        [DataMember]
        public string initial { get; set;}
        [DataMember]
        public string subMenuType { get; set;}
        [DataMember]
        public string seq { get; set;}
        /// <summary>
        /// Matched exactly against values such as "mail" or "task" to pick the request and the card
        /// position.
        /// </summary>
        [DataMember]
        public string appName { get; set; }
        [DataMember]
        public string parentId { get; set; }
        [DataMember]
        public string thread { get; set;}
        [DataMember]
        public string accessSetting { get; set; }
        /// <summary>
        /// Without DataMember this property is left out of data-contract serialization.
        /// </summary>
        public string localViewName { get; set; }
    }
}
