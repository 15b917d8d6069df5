/*
 * Defines the request and response shapes for login-related calls: credentials, one-time password,
 * certificate check, login configuration, session switch, logout and keep-alive. Request types
 * derive from BaseReqTransObject and hold plain properties. Response types derive from
 * BaseTransObject and mark their members with DataMember, usually wrapping a nested data object.
 * Several response types declare no members of their own.
 */
using GroupOffice.Common;
using GroupOffice.Config;
using System;
using System.Runtime.Serialization;


namespace GroupOffice.Login.TransObject
{
    public class LoginReqTO : BaseReqTransObject, IDisposable
    {
        
        public string username { get; set; }

        public string password { get; set; }

        public string companyId { get; set; }
        
        public string locale { get; set; }

        

        /// <summary>
        /// Setting the fields to null only drops this object's references to the credential
        /// strings. The string contents stay in memory until garbage collection reclaims them.
        /// </summary>
        public void Dispose()
        {
            username = null;
            password = null;
            companyId = null;
            locale = null;
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Because DataContract is present, only members marked DataMember take part in data-contract
    /// serialization. Each one is serialized under its property name, so renaming a property
    /// changes the serialized name.
    /// </summary>
    [Serializable]
    [DataContract]
    public class LoginTO : BaseTransObject
    {
        [DataMember]
        public LoginData data { get; set; }
    }

    [Serializable]
    [DataContract]
    public class LoginData
    {

        [DataMember]
        public string redirect { get; set; }

        [DataMember]
        public string  certType { get; set; }

        [DataMember]
        public string certInstUrl { get; set; }

        [DataMember]
        public string xmppDomain { get; set; }

        [DataMember]
        public string xmppHost { get; set; }
        
    }

    [Serializable]
    [DataContract]
    public class LogoutTO : BaseTransObject
    {
        
    }

    [Serializable]
    [DataContract]
    public class AliveTO : BaseTransObject
    {

    }

    public class DomainCheckedTO : BaseTransObject
    {
        public DomainCheckedTO()
        {
        }
    }

    [Serializable]
    [DataContract]
    public class LoginConfigTO : BaseTransObject
    {
        [DataMember]
        public LoginConfigData data { get; set; }
    }


    [Serializable]
    [DataContract]
    public class LoginConfigData
    {
        [DataMember]
        public string protocol { get; set; }

        [DataMember]
        public string scope { get; set; }

        /// <summary>
        /// Both flags are strings rather than booleans, so readers must compare text instead of
        /// testing a bool.
        /// </summary>
        [DataMember]
        public string useMultiSiteSelect { get; set; }

        [DataMember]
        public string useMultiSiteChat { get; set; }
    }


    public class OTPLoginReqTO : BaseReqTransObject
    {

        public string userOtp { get; set; }
    }

    [Serializable]
    [DataContract]
    public class OTPLoginTO : BaseTransObject
    {
        
    }

    public class CheckCertReqTO : BaseReqTransObject
    {
        public string signCertSn { get; set; }
        public string signCertDn { get; set; }
        
    }

    [Serializable]
    [DataContract]
    public class CheckCertTO : BaseTransObject
    {
        
    }

    [Serializable]
    [DataContract]
    public class SessionSwitchTO : BaseTransObject
    {

        [DataMember]
        public SessionSwitchData data { get; set; }
    }

    /// <summary>
    /// Carries the company id returned after a session switch, the same field name that LoginReqTO
    /// sends.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SessionSwitchData

    {
        [DataMember]
        public string companyId { get; set; }

     }
}
