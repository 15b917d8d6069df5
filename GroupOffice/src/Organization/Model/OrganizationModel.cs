using System.Windows.Data;

namespace GroupOffice.Organization.Model
{
    /// <summary>
    /// OrganizationSqliteTask 조회 결과 (조직도, 즐겨찾기, 검색결과)
    /// </summary>
    public class OrganizationModel
    {
        public OrganizationModel()
        {
            // Created here so Children is never null unless the setter replaces it.
            Children = new CompositeCollection();
        }

        public CompositeCollection Children { get; set; }

        /// <summary>
        /// Set by OrganizationSqliteTask to the number of top-level children, not the number of
        /// persons.
        /// </summary>
        public int totalCount { get; set; }
    }
}
