/*
 * Base for Today payloads; localViewName has no DataMember, so serialization skips it.
 */
using GroupOffice.Common;
using System.Runtime.Serialization;
using System;

namespace GroupOffice.Today.TransObject
{
    [Serializable]
    [DataContract]
    class TodayEntityTO : BaseTransObject
    {
        public string localViewName { set; get; }
    }

}
