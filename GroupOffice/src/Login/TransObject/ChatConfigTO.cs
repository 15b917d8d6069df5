/*
 * Transfer object that adds a chat configuration data member to the inherited code, name and
 * message.
 */
using System.Runtime.Serialization;
using GroupOffice.Common;

namespace GroupOffice.Login.TransObject
{
    [System.Serializable]
    [DataContract]
    class ChatConfigTO : BaseTransObject
    {
        [DataMember]
        public ChatConfigData data { get; set; }
    }
}
