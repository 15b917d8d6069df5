using System;
using System.Security.Cryptography;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using GroupOffice.Define;

namespace GroupOffice.Util
{
    public class FileUtil
    {
        private const String TEMP               = @"\TEMP";
        
        public static string GetApplicationPath() {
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
            return GetApplicationDataPath() + @"\log";
        }

        public static string GetApplicationDataPath()
        {
            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            Assembly asm = Assembly.GetExecutingAssembly();
            System.Reflection.AssemblyCompanyAttribute acAttribute = (System.Reflection.AssemblyCompanyAttribute)
                        asm.GetCustomAttributes(typeof(System.Reflection.AssemblyCompanyAttribute), false)[0];

            AssemblyProductAttribute apAttribute = (AssemblyProductAttribute)
                    asm.GetCustomAttributes(typeof(AssemblyProductAttribute), false)[0];

            path = path + @"\" + acAttribute.Company + @"\" + apAttribute.Product;
            return path;
        }
    }
}
