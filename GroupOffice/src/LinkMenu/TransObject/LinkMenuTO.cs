/*
 * Data contracts for a link menu response. LinkMenuTO carries a LinkMenuData, which holds an
 * install locale and a list of links. Each link has names in several languages, a URL, popup width
 * and height, a location and two flags kept as strings, plus optional attachment data. The
 * attachment holds timestamps, a path, an extension, a size and three thumbnail URLs. All types
 * are plain settable properties marked for both data-contract and binary serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using GroupOffice.Common;

namespace GroupOffice.LinkMenu.TransObject
{
    [DataContract]
    [Serializable]
    public class LinkMenuTO : BaseTransObject
    {
        /// <summary>
        /// Payload of the response, alongside the fields inherited from BaseTransObject.
        /// </summary>
        [DataMember]
        public LinkMenuData data { get; set; }
    }

    [DataContract]
    [Serializable]
    public class LinkMenuData
    {
        [DataMember]
        public string installLocale { get; set; }

        [DataMember]
        public List<LinkMenuDataItem> links { get; set; }
    }

    [DataContract]
    [Serializable]
    public class LinkMenuDataItem
    {
        [DataMember]
        public int id { get; set; }

        /// <summary>
        /// One display name per language; which one is shown is decided outside these types.
        /// </summary>
        [DataMember]
        public string koname { get; set; }

        [DataMember]
        public string enname { get; set; }

        [DataMember]
        public string jpname { get; set; }

        [DataMember]
        public string zhcnname { get; set; }

        [DataMember]
        public string zhtwname { get; set; }

        [DataMember]
        public string viname { get; set; }

        [DataMember]
        public string url { get; set; }

        /// <summary>
        /// Popup size as integers, in the same form as the width and height that LinkMenuSelfWindow
        /// takes.
        /// </summary>
        [DataMember]
        public int popupWidth { get; set; }

        [DataMember]
        public int popupHeight { get; set; }        

        [DataMember]
        public string location { get; set; }

        /// <summary>
        /// These flags are strings rather than booleans, so their values are compared as text.
        /// </summary>
        [DataMember]        
        public string useQuickLink { get; set; }        

        [DataMember]        
        public string systemLink { get; set; }        
       
        /// <summary>
        /// Attachment details for the link. They may be absent, in which case this property is
        /// null.
        /// </summary>
        [DataMember]        
        public LinkAttachData attach { get; set; }
    }

    [DataContract]
    [Serializable]
    public class LinkAttachData
    {
        [DataMember]        
        public int id { get; set; }

        [DataMember]        
        public string createdAt { get; set; }

        [DataMember]        
        public string updatedAt { get; set; }

        [DataMember]        
        public string name { get; set; }

        [DataMember]        
        public string path { get; set; }

        [DataMember]        
        public string extention { get; set; }

        [DataMember]        
        public int size { get; set; }

        [DataMember]        
        public string thumbLarge { get; set; }

        [DataMember]        
        public string thumbMid { get; set; }

        [DataMember]        
        public string thumbSmall { get; set; }
    }    
}
