namespace GroupOffice.Chat.UrlMeta
{
    /// <summary>
    /// URL 미리보기 (Open Graph meta)
    /// </summary>
    public class OGMeta
    {
        /// <summary>
        /// After ParseOG, title is never null; url is the og:url value when one was found.
        /// </summary>
        public string url { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public string image { get; set; }
    }
}
