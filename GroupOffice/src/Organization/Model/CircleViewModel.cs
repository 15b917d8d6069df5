/*
 * Three plain holders for target entries, each with a ToString that gives its display text: the
 * department name, the user's name and position, or the code name.
 */
namespace GroupOffice.Organization.Model
{
    /// <summary>
    /// 알림톡 대상 부서
    /// </summary>
    public class CircleDepartmentViewModel
    {
        public string DeptId { get; set; }

        public string DepartmentName { get; set; }

        public bool IsSubInclude { get; set; }

        public override string ToString()
        {
            return DepartmentName;
        }
    }

    /// <summary>
    /// 알림톡 대상 사용자
    /// </summary>
    public class CirclePersonViewModel
    {
        public UserInfoModel UserInfo { get; set; }

        public override string ToString()
        {
            // A missing user shows as empty text. Otherwise the name and position are joined by
            // one space, giving "Name " when Position is empty.
            return UserInfo == null ? "" : UserInfo.Name + " " + UserInfo.Position;
        }
    }

    /// <summary>
    /// 알림톡 대상 직위/직급/직책/사용자 그룹
    /// </summary>
    public class CircleDomainCodeViewModel
    {
        public string id { get; set; }

        public string name { get; set; }

        public string codeType { get; set; }

        public override string ToString()
        {
            return name;
        }
    }
}
