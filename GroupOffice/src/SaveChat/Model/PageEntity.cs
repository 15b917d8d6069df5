/*
 * Paging input for the list and search queries: Offset is rows per page (default 30), and Page is
 * the zero-based page index.
 */
using GroupOffice.Common;
using GroupOffice.Properties;

namespace GroupOffice.SaveChat.Model
{
    public class PageEntity
    {
        public PageEntity()
        {
            this.Offset = 30;
        }

        public int Offset { get; set; }
        public int Page { get; set; }
    }
}
