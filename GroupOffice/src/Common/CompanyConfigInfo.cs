namespace GroupOffice.Common
{
    /// <summary>
    /// Per-company settings kept in the config file: organization revisions, sort flag, profile items, department order.
    /// </summary>
    public class CompanyConfigInfo
    {
        /// <summary>
        /// Every value is kept as a string, flags and revision numbers included. Fields stay null
        /// until set; a default entry sets only CompanyId.
        /// </summary>
        public string CompanyId { get; set; }
        public string OrgDeptsRevNum { get; set; }
        public string OrgUsersRevNum { get; set; }
        public string OrgRelationRevNum { get; set; }
        public string SortFlag { get; set; }
        public string ProfileVisibleItems { get; set; }
        public string DeptOrderConfigUse { get; set; }
        public string DeptOrderConfigByString { get; set; }
    }
}
