namespace GroupOffice.Organization.Model
{
    /// <summary>
    /// 조직도 사용자 항목
    /// </summary>
    public class OrgaPersonViewModel : TreeViewItemViewModel
    {
        private bool mIsMultiSelected;

        public UserInfoModel UserInfo { get; set; }

        /// <summary>
        /// Holds the department or company the person was listed under. Search results leave it
        /// unset.
        /// </summary>
        public string parentDeptId { get; set; }

        public bool IsMultiSelected
        {
            get { return mIsMultiSelected; }
            // The only property here that raises PropertyChanged. It fires on every set, even when
            // the value is unchanged.
            set { mIsMultiSelected = value; OnPropertyChanged("IsMultiSelected"); }
        }
    }

    /// <summary>
    /// 즐겨찾기 사용자
    /// </summary>
    public class OrgaFavViewModel : OrgaPersonViewModel
    {
    }

    /// <summary>
    /// 검색 결과 사용자
    /// </summary>
    public class SearchOrgaPersonViewModel : OrgaPersonViewModel
    {
    }

    /// <summary>
    /// 검색 결과 중 로그인 사용자 본인(계열사 계정 포함)
    /// </summary>
    public class OrgaSelfInfoViewModel : OrgaPersonViewModel
    {
    }
}
