/*
 * Query parameters for the department list of one company, with rdate, page and offset all passed
 * as strings.
 */
using GroupOffice.Common;

namespace GroupOffice.Organization.TransObject
{
    class DepartmentReqTO : BaseReqTransObject
    {
        /// <summary>
        /// 계열사Id
        /// </summary>
        public string companyId { get; set; }
        public string rdate { get; set; }
        public string page { get; set; }
        public string offset { get; set; }
    }
}
