/*
 * Serializable data contracts for the profile visible-items response. ProfileVisibleItemsTO adds a
 * data member to the common base transfer object. ProfileVisibleItemsData holds two strings,
 * allowed and visibleProfileItems.
 */
using System;
using System.Runtime.Serialization;

namespace GroupOffice.Login.TransObject
{
    #region : ProfileVisibleItemsTO 클래스 :
    /// <summary>
    /// 프로필 출력 항목 To 클래스
    /// </summary>
    [Serializable]
    [DataContract]
    public class ProfileVisibleItemsTO : GroupOffice.Common.BaseTransObject
    {
        #region : 변수 :
        [DataMember]
        public ProfileVisibleItemsData data { get; set; }
        #endregion
    }

    [Serializable]
    [DataContract]
    public class ProfileVisibleItemsData
    {
        [DataMember]
        public string allowed { get; set; }
        [DataMember]
        public string visibleProfileItems { get; set; }
    }
    #endregion
}
