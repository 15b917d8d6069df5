/*
 * String helpers for emails, file paths, extensions and FileType, emptiness and equality tests,
 * list splitting, SecureString conversion, truncation, URL detection and escaping, cache file
 * names for image URLs, and readable byte sizes. The path and extension helpers catch exceptions,
 * log them and return null or exe. The email helpers let exceptions through.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Text.RegularExpressions;
using System.Linq;
using System.Security.Cryptography;
using GroupOffice.Define;

namespace GroupOffice.Util
{
    static class StringUtil
    {
        public static string getDomainExtractFromEmail(string email)
        {
            int fIdx = email.IndexOf("@");
            int len = email.Length - fIdx - 1;
            string domain = email.Substring(fIdx + 1, len);
            return domain;
        }

        public static string GetIDExtractFromEmail(string email)
        {
            int fIdx = email.IndexOf("@");
            // The address must contain '@'; otherwise Substring gets length -1 and throws.
            string id = email.Substring(0, fIdx);
            return id;
        }

        public static string getFileNameExtractFromPath(string strPath)
        {
            try
            {
                // Either separator counts; with none found the index is -1 and the whole string is
                // returned. "C:\a\b.txt" gives "b.txt".
                int idxSlash = strPath.LastIndexOfAny(new char[] { '\\', '/' });
                return strPath.Substring(idxSlash + 1, strPath.Length - (idxSlash + 1));
            }
            catch (Exception ex)
            {
                Logger.writeError("getFileNameExtractFromPath Exception " + ex.Message);
            }
            return null;
        }

        public static string getExtStringFromPath(string strPath)
        {
            try
            {
                int idxDot = strPath.LastIndexOf(".");
                // A dot at or before the last separator belongs to a folder name, and no dot at
                // all gives -1 <= -1, so there is no extension: "C:\v1.2\file" gives "",
                // "a.tar.gz" gives "gz".
                if (idxDot <= strPath.LastIndexOfAny(new char[] { '\\', '/' }))
                    return "";
                return strPath.Substring(idxDot + 1, strPath.Length - (idxDot + 1));
            }
            catch (Exception ex)
            {
                Logger.writeError("getExtStringFromPath strPath=" + strPath + " Exception " + ex.Message);
            }
            return null;
        }

        //9 : photo, 8: music, 7 : video, 6 : exe, 5 : xls, 4 : txt, 3 : ppt, 2 : pdf, 1 : hwp, 0 : doc
        public static FileType getFileTypeFromPath(string path)
        {
            try 
	        {
                string strExt = getExtStringFromPath(path);
                // Substring tests in this order, so "docx", "xlsx" and "pptx" fall to their base
                // types, and an empty or unmatched extension is exe. A null path yields a null
                // extension, whose ToLower throws into the catch.
                if (strExt.ToLower().Contains("doc")) return FileType.doc;
                if (strExt.ToLower().Contains("txt")) return FileType.txt;
                if (strExt.ToLower().Contains("pdf")) return FileType.pdf;
                if (strExt.ToLower().Contains("ppt")) return FileType.ppt;
                if (strExt.ToLower().Contains("xls")) return FileType.xls;
                if (strExt.ToLower().Contains("hwp")) return FileType.hwp;
                if (strExt.ToLower().Contains("avi")) return FileType.movie;//7 : movie
                if (strExt.ToLower().Contains("mp3")) return FileType.music;//8 : music
                if (strExt.ToLower().Contains("jpg") ||
                    strExt.ToLower().Contains("gif") ||
                    strExt.ToLower().Contains("png") ||
                    strExt.ToLower().Contains("bmp"))
                    return FileType.photo;//9 : photo
                return FileType.exe;//6 : exe
	        }
	        catch (Exception ex)
	        {
                Logger.writeError("getFileTypeFromExtString path=" + path + ", Exception-" + ex.Message);
                return FileType.exe;
	        }
        }

        private static readonly Regex URL_REGEX = new Regex(@"(https?://|www\.)[^\s<>""]+", RegexOptions.IgnoreCase);

        public static bool isEmpty(string value)
        {
            return value == null || value.Equals("");
        }

        public static bool isEmpty(object value)
        {
            // Overload for non-string values: empty means ToString() gives "". String arguments
            // bind to the string overload at compile time.
            return value == null || value.ToString().Equals("");
        }

        public static bool isNotEmpty(this string value)
        {
            return !isEmpty(value);
        }

        public static bool strEqual(this string value, string other)
        {
            // Ordinal, case-sensitive comparison; a null value is never equal, even to null.
            return value != null && value.Equals(other);
        }

        public static List<string> split(string value, char separator)
        {
            List<string> list = new List<string>();
            if (isEmpty(value))
                return list;
            foreach (string item in value.Split(separator))
            {
                // Pieces are trimmed and blank ones dropped: "a, ,b" split on ',' gives ["a",
                // "b"].
                if (!item.Trim().Equals(""))
                    list.Add(item.Trim());
            }
            return list;
        }

        public static bool containsIgnoreCase(List<string> list, string value)
        {
            return list.Any(item => item.Equals(value, StringComparison.OrdinalIgnoreCase));
        }

        public static string convertUnSecureString(SecureString secureString)
        {
            if (secureString == null)
                return "";
            // The secret is copied to unmanaged memory; the finally block zeroes and frees that
            // copy even when reading it throws.
            IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(secureString);
            try
            {
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }

        public static string ellipsis(string value, int maxLength)
        {
            if (value == null || value.Length <= maxLength)
                return value;
            // The result can reach maxLength + 3 characters: ("abcdef", 3) gives "abc...".
            return value.Substring(0, maxLength) + "...";
        }

        public static string UrlEncode(string value)
        {
            // Escapes every reserved character, so a space becomes %20.
            return value == null ? "" : Uri.EscapeDataString(value);
        }

        public static bool hasUrlText(string message)
        {
            return message != null && URL_REGEX.IsMatch(message);
        }

        public static string getUrlText(string message)
        {
            Match match = URL_REGEX.Match(message ?? "");
            if (!match.Success)
                return null;
            return match.Value.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? "http://" + match.Value : match.Value;
        }

        // local cache file name of a server image: its path and query with every character not allowed in a file name as '_'
        public static string getFileNameExtractFromUrl(string url)
        {
            Uri uri;
            // A string that is not an absolute URL is used as it stands. Example: path and query
            // /img/a.png?s=1 turns '/' and '?' into '_', giving _img_a.png_s=1, and trimming the
            // outer '_' leaves img_a.png_s=1.
            string name = Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.PathAndQuery : url;
            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name.Trim('_');
        }

        // the URL to request: the image URL without its #fragment
        public static string getSubExtractFromUrl(string originUrl)
        {
            int idx = originUrl.IndexOf('#');
            return idx < 0 ? originUrl : originUrl.Substring(0, idx);
        }

        public static string getPathExtractFromFilePath(string filePath)
        {
            if (filePath == null)
                return null;
            int idx = filePath.LastIndexOf(@"\");
            // Only the backslash separates here; with none the result is "". "C:\a\b.txt" gives
            // "C:\a".
            return idx < 0 ? "" : filePath.Substring(0, idx);
        }

        public static string byteToStr(double size)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            int unit = 0;
            // Divides by 1024 until under 1024 or at TB: 1536 gives "1.5 KB", 1000 stays "1000 B".
            // Bytes show no decimals, larger units at most one, with the current culture's decimal
            // separator.
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return (unit == 0 ? size.ToString("0") : size.ToString("0.#")) + " " + units[unit];
        }
    }
}
