/*
 * Fetches a web page and builds a link preview from it. FetchOG reads at most MAX_READ_LENGTH
 * characters and passes them to ParseOG. ParseOG reads og:title, og:description, og:image and
 * og:url from meta tags, and for the title falls back to the title element and then to the url.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using GroupOffice.Util;

namespace GroupOffice.Chat.UrlMeta
{
    /// <summary>
    /// 웹 페이지를 받아 og:* meta 를 읽는다.
    /// </summary>
    public class HtmlTool
    {
        /// <summary>
        /// Reading stops at 100 * 1024 = 102,400 characters, so meta tags beyond that point are
        /// never seen.
        /// </summary>
        private const int MAX_READ_LENGTH = 100 * 1024;
        private static readonly Regex RE_META = new Regex(@"<meta\s[^>]*>", RegexOptions.IgnoreCase);
        private static readonly Regex RE_ATTR = new Regex(@"(property|name|content)\s*=\s*(""([^""]*)""|'([^']*)')", RegexOptions.IgnoreCase);
        private static readonly Regex RE_TITLE = new Regex(@"<title[^>]*>([^<]*)</title>", RegexOptions.IgnoreCase);

        public static OGMeta FetchOG(string url)
        {
            try
            {
                if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    url = "http://" + url;
                }
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = 5000;
                request.UserAgent = "Mozilla/5.0";
                string html;
                // The response charset is used only when the Content-Type header names one;
                // otherwise the body is decoded as UTF-8.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(),
                    response.ContentType.IndexOf("charset=", StringComparison.OrdinalIgnoreCase) >= 0 ? Encoding.GetEncoding(response.CharacterSet) : Encoding.UTF8))
                {
                    char[] buffer = new char[MAX_READ_LENGTH];
                    html = new string(buffer, 0, reader.ReadBlock(buffer, 0, buffer.Length));
                }
                return ParseOG(url, html);
            }
            catch (Exception e)
            {
                Logger.writeError("HtmlTool/FetchOG Exception url=", url, ", ", e.Message);
                return null;
            }
        }

        public static OGMeta ParseOG(string url, string html)
        {
            OGMeta og = new OGMeta();
            og.url = url;
            foreach (Match meta in RE_META.Matches(html))
            {
                string property = null, content = null;
                foreach (Match attr in RE_ATTR.Matches(meta.Value))
                {
                    // Group 3 is a double-quoted value and group 4 a single-quoted one. A content
                    // attribute sets content, while property or name both set the lower-cased key,
                    // and the last one in the tag wins.
                    string value = WebUtility.HtmlDecode(attr.Groups[3].Success ? attr.Groups[3].Value : attr.Groups[4].Value);
                    if (attr.Groups[1].Value.ToLower().Equals("content"))
                        content = value;
                    else
                        property = value.ToLower();
                }
                if (property == "og:title") og.title = content;
                else if (property == "og:description") og.description = content;
                else if (property == "og:image") og.image = content;
                else if (property == "og:url") og.url = content;
            }
            // An og:title meta with empty content keeps "" as the title; only a missing one, or
            // one without content, triggers the fallback.
            if (og.title == null)
            {
                Match title = RE_TITLE.Match(html);
                og.title = title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value.Trim()) : url;
            }
            return og;
        }
    }
}
