namespace GroupOffice.Organization.Model
{
    /// <summary>
    /// 직위/직급/직책, 사용자 그룹 코드
    /// </summary>
    public class DomainCodeViewModel
    {
        /// <summary>
        /// Plain properties with no change notification, so bound views do not see later edits.
        /// </summary>
        public string id { get; set; }

        public string code { get; set; }

        public string name { get; set; }
    }
}
