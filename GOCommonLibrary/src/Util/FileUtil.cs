/*
 * Builds and manages the application's folders. Each data path starts from the per-user local
 * application data folder plus the company and product names read from the executing assembly's
 * attributes. Temp, thumbnail, image viewer and upload folders are created when first requested,
 * while the log path is only returned. Thumbnail and image viewer folders can be deleted with all
 * their content, with failures logged instead of thrown.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using GroupOffice.Define;

namespace GroupOffice.Util
{
    public partial class FileUtil
    {
        private const String TEMP               = @"\TEMP";
        
        public static string GetApplicationPath() {
            // Folder of the running executable; Logger.initLogger looks for its configuration file
            // here.
            return System.Windows.Forms.Application.StartupPath;
        }
        public static string GetTempPath() {
            string path = GetApplicationDataPath() + TEMP;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        public static String GetApplicationLogPath()
        {
            // Only builds the path; Logger.initLogger points the file appenders at it.
            return GetApplicationDataPath() + @"\log";
        }

        public static string GetApplicationDataPath()
        {
            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            Assembly asm = Assembly.GetExecutingAssembly();
            // Recomputed by reflection on every call; the [0] indexing needs both the
            // AssemblyCompany and AssemblyProduct attributes on the assembly, and the call throws
            // without either.
            System.Reflection.AssemblyCompanyAttribute acAttribute = (System.Reflection.AssemblyCompanyAttribute)
                        asm.GetCustomAttributes(typeof(System.Reflection.AssemblyCompanyAttribute), false)[0];

            AssemblyProductAttribute apAttribute = (AssemblyProductAttribute)
                    asm.GetCustomAttributes(typeof(AssemblyProductAttribute), false)[0];

            // Example: company C and product P give <LocalAppData>\C\P.
            path = path + @"\" + acAttribute.Company + @"\" + apAttribute.Product;
            return path;
        }

        private const String THUMBNAIL          = @"\thumbnail";
        private const String IMAGEVIEWER        = @"\imageviewer";
        private const String UPLOADTEMP         = @"\upload";

        /// <summary>
        /// Creates the folder, with any missing parents, only when absent; the getters below call
        /// it so they return a folder that exists.
        /// </summary>
        public static void CreatePath(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public static string GetApplicationThumnailPath()
        {
            string path = GetApplicationDataPath() + THUMBNAIL;
            CreatePath(path);
            return path;
        }

        public static string GetApplicationImageViewerDiaplayImagePath()
        {
            string path = GetApplicationDataPath() + IMAGEVIEWER;
            CreatePath(path);
            return path;
        }

        public static string GetApplicationUploadTempPath()
        {
            string path = GetApplicationDataPath() + UPLOADTEMP;
            CreatePath(path);
            return path;
        }

        public static void DeleteThumbnailPath()
        {
            DeletePath(GetApplicationDataPath() + THUMBNAIL);
        }

        public static void DeleteImageViewerDiaplayImagePath()
        {
            DeletePath(GetApplicationDataPath() + IMAGEVIEWER);
        }

        private static void DeletePath(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    // Recursive delete removes files and sub-folders; any error, such as a file in
                    // use, is logged and the method returns normally.
                    Directory.Delete(path, true);
                }
            }
            catch (Exception ex)
            {
                Logger.writeError("FileUtil/DeletePath path=" + path + " Exception " + ex.Message);
            }
        }

        // a downloaded image is usable when the file is there and not empty
        public static bool isValidationImageFile(string path)
        {
            return File.Exists(path) && new FileInfo(path).Length > 0;
        }
    }
}
