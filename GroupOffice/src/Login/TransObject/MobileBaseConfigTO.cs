/*
 * Data contracts for the mobile base config reply. MobileBaseConfigTO wraps MobileBaseConfigData,
 * which holds the server's boolean feature switches and a nested MobileChatConfigModel with the
 * chat attachment settings.
 */
using System.Runtime.Serialization;
using GroupOffice.Common;

namespace GroupOffice.Login.TransObject
{
    // URL_MOBILE_BASE_CONFIG: the functions the server turns on for the messenger
    [System.Serializable]
    [DataContract]
    class MobileBaseConfigTO : BaseTransObject
    {
        [DataMember]
        public MobileBaseConfigData data { get; set; }
    }

    [System.Serializable]
    [DataContract]
    class MobileBaseConfigData
    {
        [DataMember]
        public bool noteService { get; set; }

        [DataMember]
        public bool conference { get; set; }

        [DataMember]
        public bool usePubsubCircle { get; set; }

        [DataMember]
        public bool useSiteNameConfig { get; set; }

        [DataMember]
        public bool useOrgUnfoldConfig { get; set; }

        [DataMember]
        public MobileChatConfigModel chatConfigModel { get; set; }
    }

    [System.Serializable]
    [DataContract]
    class MobileChatConfigModel
    {
        [DataMember]
        public bool attachSizeLimit { get; set; }

        [DataMember]
        public int maxAttachSize { get; set; }
    }
}
