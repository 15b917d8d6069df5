using GroupOffice.Common;
using System.IO;

namespace GroupOffice.Util
{
    public partial class FileUtil
    {
        /// <summary>
        /// A file name not yet used in the download folder: the name itself, else "name (n).ext".
        /// </summary>
        public static string GetUniqueDownFileName(string fileName)
        {
            string dir = ApplicationConfigData.GetConfig().GetDownloadPath();
            string name = Path.GetFileNameWithoutExtension(fileName);
            string ext = Path.GetExtension(fileName);
            // Only a file name is returned, not a path. For example, with a.txt and a (1).txt
            // present, a.txt gives a (2).txt.
            string result = fileName;
            for (int i = 1; File.Exists(Path.Combine(dir, result)); i++)
            {
                result = name + " (" + i + ")" + ext;
            }
            return result;
        }
    }
}
