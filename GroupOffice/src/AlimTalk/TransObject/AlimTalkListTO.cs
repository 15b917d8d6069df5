/*
 * Reply shape for the message list: the message entries and paging data, on top of the base reply
 * fields.
 */
using GroupOffice.Common;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GroupOffice.AlimTalk.TransObject
{
    [Serializable]
    [DataContract]
    class AlimTalkListTO : BaseTransObject
    {
        [DataMember]
        public List<AlimTalkListData> data { get; set; }
        [DataMember]
        public PageData page { get; set; }
    }
}
