namespace GroupOffice.Organization.Model
{
    /// <summary>
    /// 조직도 부서 항목
    /// </summary>
    public class OrgaDepartmentViewModel : TreeViewItemViewModel
    {
        public string DeptId { get; set; }

        public string DepartmentName { get; set; }

        public string DeptEmail { get; set; }

        public string CompanyId { get; set; }

        public override string ToString()
        {
            // For a company node this returns the company name.
            return DepartmentName;
        }
    }

    /// <summary>
    /// 조직도 회사 항목 (DeptId = 회사 아이디)
    /// </summary>
    public class OrgCompanyViewModel : OrgaDepartmentViewModel
    {
    }
}
