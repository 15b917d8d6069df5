/*
 * Static helpers for the WPF client. They open a URL through the shell, build a token-login URL to
 * the web site and open it once the session is confirmed, and walk the visual tree for scroll bars
 * and scroll viewers. Others read the running assembly's name and version, play a notification
 * sound, and edit the Windows registry for the per-server connection limit and the autostart
 * entry. A last check reads the installed .NET Framework 4 release number. The class holds no
 * state; the URL code reads the company, HTTPS settings and session cookie from
 * ApplicationCommonData, UrlManager and CookieManager.
 */
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Login.Worker;
using GroupOffice.Login.TransObject;
using GroupOffice.Config;
using GroupOffice;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Diagnostics;
using System.Resources;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Text;
using System.Media;
using Microsoft.Win32;
using static GroupOffice.Login.Worker.SessionCheckerTask;
using System.Windows.Media.Effects;

namespace GroupOffice.Util
{
    class ControlUtil
    {
        /// <summary>
        /// Process.Start on a URL string hands it to the shell's default handler; only
        /// Win32Exception is caught and shown together with the URL, and other exceptions reach the
        /// caller.
        /// </summary>
        public static void OpenWebBrowser(string url)
        {
            try
            {
                
                Process.Start(url);
            }
            catch (Win32Exception ig)
            {
                GOMsgBox.Show(ig.Message + ", " + url, null);
            }
        }


        /// <summary>
        /// GOGate 웹 URL을 만들어 리턴한다.
        /// </summary>
        /// <param name="subUrl"></param>
        /// <returns></returns>
        public static string getGOGateURL(string subUrl, string companyId)
        {
            StringBuilder sb = new StringBuilder();            
            // HTTPS is used only when it is enabled and its scope is ALL; any narrower scope gives
            // a plain HTTP address.
            bool isHttps = ( ApplicationCommonData.data.IsHttps && (ApplicationCommonData.data.HttpsScope == HttpsScope.ALL));
            
            sb.Append(UrlManager.getServerURL(isHttps, ApplicationCommonData.data.GroupCompany.GetCompanyInfo(companyId).SiteUrl));
            // The host context is added with a leading slash only when it is neither null nor
            // empty.
            if (!(UrlManager.GetHostContext() == null || UrlManager.GetHostContext().Equals("")))
            {
                sb.Append("/").Append(UrlManager.GetHostContext());
            }

            // subUrl and companyId are appended verbatim, and the current cookie session ID goes
            // in as the token. Example: with host context "go", the tail reads
            // /go/tokenlogin?returnUrl=<subUrl>&token=<session id>&companyId=<id>.
            sb.Append("/tokenlogin?returnUrl=").Append(subUrl).Append("&token=").Append(CookieManager.getCurrentCookieSessionID()).Append("&companyId=").Append(companyId);

            return sb.ToString();
        }

        public static void OpenGOGate(string subUrl)
        {
            // Uses the currently selected company.
            OpenGOGate(subUrl, ApplicationCommonData.data.CurruntCompany.CompanyId);
        }

        public static void OpenGOGate(string subUrl, string companyId)
        {
            // The URL is built and opened only inside the session-check callback, and only when it
            // reports SUCCESS, so the token read is the session in effect at that point; otherwise
            // the server message is shown.
            SessionCheckerTask sessionChecker = SessionCheckerTask.GetInstance();
            sessionChecker.SessionCheckerCommand((AliveTO obj) => 
            {
                if (obj.code.Equals(GOExCode.SUCCESS))
                {
                    try
                    {
                        Process.Start(getGOGateURL(subUrl, companyId));
                    }
                    catch (Win32Exception ig)
                    {
                        GOMsgBox.Show(ig.Message + ", " + subUrl, null);
                    }
                }
                else
                {
                    GOMsgBox.Show(obj.message, null);
                }
            });
        }

        /// <summary>
        ///리스트 박스 하단 감지 지원
        /// <para>전달된 객체의 리스트의 Position이 하단인지 체크하여 return</para>
        /// </summary>
        /// <param name="lb"></param>
        /// <returns></returns>
        public static bool IsListBoxBottomPosition(ListBox lb)
        {

            bool isBottom = false;

            var children = GetVisualChildCollection<ScrollBar>(lb);

            foreach (ScrollBar sb in children)
            {
                if (sb.Orientation == Orientation.Vertical)
                {
                    if (sb.Value == sb.Maximum)
                    {
                        isBottom = true;
                        break;
                    }
                }
            }
            return isBottom;
        }


        private static List<T> GetVisualChildCollection<T>(object parent) where T : Visual
        {
            List<T> visualCollection = new List<T>();
            // A parent that is not a DependencyObject is passed on as null.
            GetVisualChildCollection<T>(parent as DependencyObject, visualCollection);
            return visualCollection;
        }

        /// <summary>
        /// Depth-first search that adds matches in visit order and does not descend into an element
        /// that already matched, so a T nested inside another T is not collected.
        /// </summary>
        private static void GetVisualChildCollection<T>(DependencyObject parent, List<T> visualCollection) where T : Visual
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T)
                {
                    visualCollection.Add(child as T);
                }
                else if (child != null)
                {
                    GetVisualChildCollection<T>(child, visualCollection);
                }
            }
        }

        public static ScrollViewer GetScrollVeiwerFromTreeView(TreeView view)
        {

            ScrollViewer scrollViewer = null;
            try
            {
                Border border = null;
                // First tries the default template shape: a Border as the first child, holding the
                // ScrollViewer as its own first child.
                border = VisualTreeHelper.GetChild(view, 0) as Border;
                if (border != null)
                {
                    scrollViewer = VisualTreeHelper.GetChild(border, 0) as ScrollViewer;
                }

                if (scrollViewer == null)
                {
                    // Falls back to a template part named "_tv_scrollviewer_", which only a
                    // template declaring that name provides.
                    scrollViewer = view.Template.FindName("_tv_scrollviewer_", view) as ScrollViewer;
                    Logger.writeInfo("GetScrollVeiwerFromTreeView Templete Find scrollViewer=" + scrollViewer);
                }

            }
            catch (Exception e)
            {
                // Any failure, such as a view whose template has not produced children yet, is
                // logged, and the value found so far, possibly null, is returned.
                Logger.writeError("GetScrollVeiwerFromTreeView Exception scrollViewer=" + scrollViewer + ", TreeView" + view + ", " + e.Message);
            }




            return scrollViewer;
        }

        /// <summary>
        /// Reflection을 사용해서 현재 Application의 Version을 스트링으로 리턴한다.
        /// </summary>
        /// <returns>Version of String</returns>
        public static String GetAppVersionString()
        {
            // GetExecutingAssembly is the assembly containing this code, so moving this class into
            // a library would report that library's version.
            Assembly ass = Assembly.GetExecutingAssembly();

            Version version = ass.GetName().Version;

            return version.ToString();
        }

        /// <summary>
        /// Reflection을 사용해서 현재 Application의 이름을 스트링으로 리턴한다.
        /// </summary>
        /// <returns>Name of String</returns>
        public static String GetAppTitleString()
        {
            Assembly ass = Assembly.GetExecutingAssembly();

            return ass.GetName().Name;
        }

        /// <summary>
        /// 메신저 알림음 재생
        /// </summary>
        public static void PlayAlimSound()
        {
            // The file is taken from the sound folder under the application path; SoundPlayer.Play
            // returns without waiting for the sound to finish.
            new SoundPlayer() { SoundLocation = FileUtil.GetApplicationPath() + @"\sound\newmessage.wav" }.Play();
        }

        /// <summary>
        /// Pre-order depth-first search: returns o itself if it is a ScrollViewer, otherwise the
        /// first one found among its descendants in child order, or null.
        /// </summary>
        public static DependencyObject GetScrollViewer(DependencyObject o)
        {
            // Return the DependencyObject if it is a ScrollViewer
            if (o is ScrollViewer) { return o; }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                var child = VisualTreeHelper.GetChild(o, i);

                var result = GetScrollViewer(child);
                if (result == null)
                {
                    continue;
                }
                else
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// MaxConnectionsPerServer를 50으로 리셋한다.
        /// <para>어플리케이션 시작시 실행하면된다.</para>
        /// </summary>
        public static void ResetMaxConnection()
        {
            // thisProc is only used in the error log.
            Process thisProc = Process.GetCurrentProcess();
            RegistryKey registryKey = null;
            try
            {
                //. internet 설정 중에 max connection을 50으로 설정
                registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", true);

                // Any existing value is removed first and then written again as the integer 50,
                // which SetValue stores as a DWORD; if the key cannot be opened, the null key
                // throws here and the error is logged.
                if (registryKey.GetValue("MaxConnectionsPerServer") != null)
                {
                    registryKey.DeleteValue("MaxConnectionsPerServer", false);
                }

                registryKey.SetValue("MaxConnectionsPerServer", 50);
                Logger.writeInfo("ControlUtil/ResetMaxConnection registryKey MaxConnectionsPerServer=50");
            }
            catch (Exception e1)
            {
                Logger.writeError("ControlUtil/ResetMaxConnection thisProc=" + thisProc + ", registryKey=" + registryKey + ", " + e1.Message);
            }
            finally
            {
                // The key is closed even after a failure.
                if (registryKey != null)
                    registryKey.Close();
            }
        }

        /// <summary>
        /// Default Starup Strating PC to add Messenger Program
        /// </summary>
        public static void AddStartUpRegist()
        {
            Process thisProc = Process.GetCurrentProcess();
            RegistryKey registryKey = null;
            try
            {
                //Visual True Host Process is Disable Regist
                if (!thisProc.ProcessName.Contains("vshost"))
                {
                    // Skipped for process names containing vshost, the Visual Studio hosting
                    // process. The current user's Run key is tried first, then the machine-wide
                    // one, which needs write access; a failure to open or write it is caught and
                    // logged.
                    registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                    if (registryKey == null)
                    {
                        registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                    }

                    if (registryKey.GetValue(thisProc.ProcessName) != null)
                    {
                        registryKey.DeleteValue(thisProc.ProcessName, false);
                    }

                    // The value name is the process name and the data is the executing assembly's
                    // path, so an executable under another name adds a separate entry instead of
                    // replacing this one.
                    registryKey.SetValue(thisProc.ProcessName, Assembly.GetExecutingAssembly().Location);
                    Logger.writeInfo("ControlUtil/AddStartUpRegist registryKey ProcessName=" + thisProc.ProcessName + ", Run Value=" + registryKey.GetValue(thisProc.ProcessName));
                }

            }
            catch (Exception e1)
            {
                Logger.writeError("ControlUtil/AddStartUpRegist thisProc=" + thisProc + ", registryKey=" + registryKey + ", " + e1.Message);
            }
        }

        /// <summary>
        /// Default Starup Strating PC to reomve Messenger Program
        /// </summary>
        public static void RemoveStartUpRegist()
        {
            Process thisProc = Process.GetCurrentProcess();
            RegistryKey registryKey = null;
            try
            {
                if (!thisProc.ProcessName.Contains("vshost"))
                {
                    registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                    if (registryKey == null)
                    {
                        registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                    }
                    if (registryKey.GetValue(thisProc.ProcessName) != null)
                    {
                        registryKey.DeleteValue(thisProc.ProcessName, false);
                    }
                    // The log reads the value back after the delete, so it normally shows an empty
                    // value.
                    Logger.writeInfo("ControlUtil/RemoveStartUpRegist registryKey ProcessName=" + thisProc.ProcessName + ", Run Value=" + registryKey.GetValue(thisProc.ProcessName));
                }

            }
            catch (Exception e1)
            {
                Logger.writeError("ControlUtil/RemoveStartUpRegist thisProc=" + thisProc + ", registryKey=" + registryKey + ", " + e1.Message);
            }
        }
        
        /// <summary>
        /// 닷넷 버전 체크
        /// </summary>
        /// <returns></returns>
        public static bool IsValidDotNetVersion()
        {
            // Reads the 32-bit registry view of the .NET Framework 4 Full setup key.
            using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                // A missing key or a Release below 379893 fails the check; a missing Release value
                // converts from null to 0 and fails as well.
                if (ndpKey == null || (Convert.ToInt32(ndpKey.GetValue("Release")) < 379893))
                {
                    Logger.writeWarn("InvalidDotNetVersionException : Need to Check a Dot Net Version");
                    return false;
                }
                return true;
            }
        }

    }


}
