using System;

namespace GroupOffice.Main.Model
{
    /// <summary>
    /// 링크 메뉴 한 항목 (LinkMenuDataItem 에서 만든다)
    /// </summary>
    public class LinkMenuItem
    {
        public string AppName { get; set; }
        public string Url { get; set; }
        public int PopupWidth { get; set; }
        public int PopupHeight { get; set; }
        public LinkLocationType LocationType { get; set; }
        public string SystemLink { get; set; }
        // LinkMenuImageConvert 가 받는 아이콘 url (없으면 기본 아이콘)
        public string ImageUrl { get; set; }

        /// <summary>
        /// Case-insensitive, and only "true" or "Y" count. Null, empty, "yes" or "1" all mean not a
        /// system link.
        /// </summary>
        public bool IsSystemLink()
        {
            return "true".Equals(SystemLink, StringComparison.OrdinalIgnoreCase) || "Y".Equals(SystemLink, StringComparison.OrdinalIgnoreCase);
        }
    }
}
