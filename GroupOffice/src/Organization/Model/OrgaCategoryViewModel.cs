namespace GroupOffice.Organization.Model
{
    /// <summary>
    /// 즐겨찾기 / 조직도 / 검색결과 분류 항목
    /// </summary>
    public class OrgaCategoryViewModel : TreeViewItemViewModel
    {
        /// <summary>
        /// Plain property without change notification, unlike IsMultiSelected.
        /// </summary>
        public string CategoryName { get; set; }
    }

    /// <summary>
    /// 비어 있는 분류 표시
    /// </summary>
    public class CategoryEmptyViewModel
    {
    }

    /// <summary>
    /// 검색 결과 없음 표시
    /// </summary>
    public class SearchEmptyViewModel
    {
    }
}
