namespace GOUpdate.Properties
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.Resources;
    using System.Runtime.CompilerServices;

    [DebuggerNonUserCode, GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    public class Resources
    {
        private static CultureInfo resourceCulture;
        private static ResourceManager resourceMan;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string ALERT_CANCEL_UPDATE
        {
            get
            {
                return ResourceManager.GetString("ALERT_CANCEL_UPDATE", resourceCulture);
            }
        }

        public static Icon icon16
        {
            get
            {
                object obj = ResourceManager.GetObject("icon16", resourceCulture);
                return (Icon)obj;
            }
        }

        public static Icon icon256
        {
            get
            {
                object obj = ResourceManager.GetObject("icon256", resourceCulture);
                return (Icon)obj;
            }
        }

        public static Icon icon32
        {
            get
            {
                object obj = ResourceManager.GetObject("icon32", resourceCulture);
                return (Icon)obj;
            }
        }

        public static Icon icon48
        {
            get
            {
                object obj = ResourceManager.GetObject("icon48", resourceCulture);
                return (Icon)obj;
            }
        }

        public static string LAB_ALIM
        {
            get
            {
                return ResourceManager.GetString("LAB_ALIM", resourceCulture);
            }
        }

        public static string LAB_CANCEL
        {
            get
            {
                return ResourceManager.GetString("LAB_CANCEL", resourceCulture);
            }
        }

        public static string LAB_CONFIRM
        {
            get
            {
                return ResourceManager.GetString("LAB_CONFIRM", resourceCulture);
            }
        }

        public static string LAB_COPY_COMPLETE
        {
            get
            {
                return ResourceManager.GetString("LAB_COPY_COMPLETE", resourceCulture);
            }
        }

        public static string LAB_COPYING
        {
            get
            {
                return ResourceManager.GetString("LAB_COPYING", resourceCulture);
            }
        }

        public static string LAB_DOWNLOAD_COMPLETE
        {
            get
            {
                return ResourceManager.GetString("LAB_DOWNLOAD_COMPLETE", resourceCulture);
            }
        }

        public static string LAB_DOWNLOADING
        {
            get
            {
                return ResourceManager.GetString("LAB_DOWNLOADING", resourceCulture);
            }
        }

        public static string LAB_NO
        {
            get
            {
                return ResourceManager.GetString("LAB_NO", resourceCulture);
            }
        }

        public static string LAB_TEMPDELET_COMPLETE
        {
            get
            {
                return ResourceManager.GetString("LAB_TEMPDELET_COMPLETE", resourceCulture);
            }
        }

        public static string LAB_TEMPDELETING
        {
            get
            {
                return ResourceManager.GetString("LAB_TEMPDELETING", resourceCulture);
            }
        }

        public static string LAB_UNZIP_COMPLETE
        {
            get
            {
                return ResourceManager.GetString("LAB_UNZIP_COMPLETE", resourceCulture);
            }
        }

        public static string LAB_UNZIPING
        {
            get
            {
                return ResourceManager.GetString("LAB_UNZIPING", resourceCulture);
            }
        }

        public static string LAB_UPDATE
        {
            get
            {
                return ResourceManager.GetString("LAB_UPDATE", resourceCulture);
            }
        }

        public static string LAB_YES
        {
            get
            {
                return ResourceManager.GetString("LAB_YES", resourceCulture);
            }
        }

        public static string MSG_ERR_HTTP
        {
            get
            {
                return ResourceManager.GetString("MSG_ERR_HTTP", resourceCulture);
            }
        }

        public static string MSG_ERR_JSONPARSER
        {
            get
            {
                return ResourceManager.GetString("MSG_ERR_JSONPARSER", resourceCulture);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    ResourceManager manager = new ResourceManager("GOUpdate.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = manager;
                }
                return resourceMan;
            }
        }
    }
}
