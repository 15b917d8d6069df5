using System;
using System.Linq;
using System.Security.Cryptography;
using GroupOffice.Define;

namespace GroupOffice.Util
{
    class StringUtil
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
            string id = email.Substring(0, fIdx);
            return id;
        }

        public static string getFileNameExtractFromPath(string strPath)
        {
            try
            {
                int idxDot = strPath.LastIndexOf(@"\");
                return strPath.Substring(idxDot + 1, strPath.Length - (idxDot + 1));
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
        
    }
}
