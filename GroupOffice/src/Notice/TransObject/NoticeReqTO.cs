/*
 * Query parameters for a list request, given as a zero-based page index and a page size.
 */
using GroupOffice.Common;
using System;

namespace GroupOffice.Notice.TransObject
{
    class NoticeReqTO : BaseReqTransObject
    {
        public String page { get; set; }
        public String offset { get; set; }
    }
}
