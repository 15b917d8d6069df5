/*
 * Holds process-wide client state and small lookup registries. ApplicationCommonData is a lazily
 * created singleton, reached through data. Its constructor builds the signed-in user and company,
 * XMPP details and one instance of each manager, and it also keeps the cookie container and
 * connection flags. CompanyGroup keys CompanyInfo objects by company id and answers scans over
 * them. The remaining classes are plain settings holders or Hashtable/list registries for note
 * windows, connection icons and pending URL requests.
 */
using System;
using System.Net;
using System.Web;
using System.Security.Cryptography.X509Certificates;
using System.Resources;
using System.Collections;
using System.Security.Cryptography;
using GroupOffice.Util;
using GroupOffice.Common.Server;
using System.Web.Script.Serialization;
using System.Net.Sockets;
using Microsoft.Win32;
using System.Windows.Controls;
using CefSharp.Wpf;
using System.Windows;
using System.Collections.Generic;
using GroupOffice.Chat.Worker;
using GroupOffice.Main.Model;
using GroupOffice.NoteMail;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Media.Imaging;

namespace GroupOffice.Common
{
    class ApplicationCommonData
    {
        /// <summary>
        /// Created on the first read of data. The constructor is public, so an instance made
        /// directly is separate from this one.
        /// </summary>
        private static ApplicationCommonData instance;

        private CookieContainer cookieContainer = null;

        // https protocol state

        private bool isHttps = false;

        private HttpsScope httpsScope;

        // ignore https connect control
         
        private bool ignoreSSL = false;

        // network is lock state

        private bool isLock = false;

        public StartArgumentsInfo StartArgument = null;

        public static ApplicationCommonData data
        {
            get
            {
                if (instance == null)
                {
                    instance = new ApplicationCommonData();
                }
                return instance;
            }
        }

        public ApplicationCommonData()
        {
            CurruntCompany = new MyCompanyInfo();
            My = new MyUserInfo();
            Xmpp = new XmppInfo();
            StartArgument = new StartArgumentsInfo();
            ConnectIconMap = new ConnectIconManager();
            UserImageReqManager = new UserImageDownloadManager();
            MetaUrlReqManager = new MetaUrlReqManager();
            functionPolicy = new FunctionPolicy();
            NoteProcessManager = new NoteWindowProcessManager();
            GroupCompany = new CompanyGroup();
        }

        /// <summary>
        /// Creates the container on first read. Assigning null makes the next read create a fresh,
        /// empty one.
        /// </summary>
        public CookieContainer CookieContainer
        {
            get
            {
                if (cookieContainer == null)
                {
                    cookieContainer = new CookieContainer();
                }
                return cookieContainer;
            }
            set { cookieContainer = value; }
        }

        public string WasHost { get; set; }

        public string WasPort { get; set; }

        /// <summary>
        /// An HTTPS-only build always reports true, whatever was stored through the setter.
        /// </summary>
        public bool IsHttps
        {
            get
            {
                if ( BuildConfig.GetConfig().IsHttpsOnly() )
                {
                    return true;
                }
                return isHttps;
            }
            set
            {
                isHttps = value;
            }
        }

        /// <summary>
        /// An HTTPS-only build likewise forces HttpsScope.ALL, and the stored value applies only
        /// otherwise.
        /// </summary>
        public HttpsScope HttpsScope
        {
            get
            {
                if (BuildConfig.GetConfig().IsHttpsOnly())
                {
                    return HttpsScope.ALL;
                }
                return httpsScope;
            }
            set
            {
                httpsScope = value;
            }
        }

        public bool IgnoreSSL
        {
            get
            {
                return ignoreSSL;
            }
            set
            {
                ignoreSSL = value;
            }
        }

        public bool IsLock
        {
            get
            {
                return isLock;
            }
            set
            {
                isLock = value;
            }
        }

        public MyCompanyInfo CurruntCompany { get; set; }

        public MyUserInfo My { get; set; }

        public XmppInfo Xmpp { get; set; }

        public FunctionPolicy functionPolicy { get; set; }

        public UserImageDownloadManager UserImageReqManager { get; set; }

        public MetaUrlReqManager MetaUrlReqManager { get; set; }

        public ConnectIconManager ConnectIconMap { get; set; }

        public NoteWindowProcessManager NoteProcessManager { get; set; }

        public CompanyGroup GroupCompany { get; set; }

        // legacy link menu

        public LinkMenuModel LegacyLinkMenu { get; set; }

        // first login user id
        public string RepUserLoginId { get; set; }
    }

    public class CompanyGroup
    {
        /// <summary>
        /// Keys are company ids. The Hashtable indexer returns null for a missing key, which the
        /// null checks below rely on.
        /// </summary>
        Hashtable companyInfo = new Hashtable();

        //map<companyid, companyinfo>
        public CompanyInfo GetCompanyInfo(string companyId)
        {
            // Get-or-create: an unknown id adds and returns a new empty CompanyInfo, so this call
            // also grows the table. ExistCompany tests without adding. A null id throws, because
            // Hashtable rejects null keys.
            if (companyInfo[companyId] == null)
            {
                // add new company info
                companyInfo.Add(companyId, new CompanyInfo());
            }
            return (CompanyInfo)companyInfo[companyId];
        }

        /// <summary>
        /// A linear scan that returns the first company whose UserId matches, or null. With several
        /// matches, which one is found depends on Hashtable enumeration order, which is not
        /// defined.
        /// </summary>
        public CompanyInfo GetUserInCompanyInfo(string userId)
        {
            CompanyInfo res = null;
            foreach (DictionaryEntry en in companyInfo)
            {
                CompanyInfo ci = (CompanyInfo)en.Value;
                if (ci.UserId != null && ci.UserId.Equals(userId))
                {
                    res = ci;
                    break;
                }
            }
            return res;
        }

        public CompanyInfo GetHostInCompanyInfo(string host)
        {
            CompanyInfo res = null;
            foreach (DictionaryEntry en in companyInfo)
            {
                CompanyInfo ci = (CompanyInfo)en.Value;
                if (ci.SiteUrl != null && ci.SiteUrl.Equals(host))
                {
                    res = ci;
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// Counts companies where both UserPcMessengerAccessible and UserUseOrg are set. For
        /// example, companies flagged (true,true), (true,false) and (false,true) give 1.
        /// </summary>
        public int GetValidCompaniesCount()
        {
            int count = 0;
            foreach (DictionaryEntry en in companyInfo)
            {
                CompanyInfo ci = (CompanyInfo)en.Value;
                if ( ci.UserPcMessengerAccessible && ci.UserUseOrg)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Counts companies with a non-empty login id and messenger access, ignoring UserUseOrg.
        /// </summary>
        public int GetIntegrateCompaniesCount()
        {
            int count = 0;
            foreach (DictionaryEntry en in companyInfo)
            {
                CompanyInfo ci = (CompanyInfo)en.Value;
                if (ci.UserLoginId != null && !ci.UserLoginId.Equals("") && ci.UserPcMessengerAccessible)
                {
                    count++;
                }
            }
            return count;
        }

        public int GetAllCompaniesCount()
        {
            return companyInfo.Count;
        }

        /// <summary>
        /// Returns the live table, not a copy, so a caller's changes affect this group.
        /// </summary>
        public Hashtable GetCompaniesHashtable()
        {
            return companyInfo;
        }

        public void clearCompanies()
        {
            companyInfo.Clear();
        }

        public bool ExistCompany(string companyId)
        {

            if (companyInfo[companyId] == null)
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Same scan as GetUserInCompanyInfo, reduced to whether any match exists.
        /// </summary>
        public bool ExistGroupInUser(string userId)
        {
            bool result = false;
            foreach (DictionaryEntry en in companyInfo)
            {
                CompanyInfo ci = (CompanyInfo)en.Value;
                if (ci.UserId != null && ci.UserId.Equals(userId))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// True as soon as any company has UserUseOrg set, and false for an empty table.
        /// </summary>
        public bool isUesOrgByCompanies()
        {
            foreach (DictionaryEntry en in companyInfo)
            {
                CompanyInfo ci = (CompanyInfo)en.Value;
                if (ci.UserUseOrg)
                {
                    return true;
                }
            }
            return false;
        }

       

    }

    public class CompanyInfo
    {
        public CompanyInfo()
        {
            profileVisiblePolicy = new ProfileVisiblePolicy();
        }
        public string  CompanyId { get; set; }

        public string CompanyName { get; set; }

        public string SiteUrl { get; set; }

        public string UserId { get; set; }

        public string UserLoginId { get; set; }

        public bool UserUseOrg { get; set; }

        public bool UserPcMessengerAccessible { get; set; }

        public int sortOrder { get; set; }

        public ProfileVisiblePolicy profileVisiblePolicy { get; set; }

        public String GroupDepth { get; set; }
    }

    public class FunctionPolicy
    {
        public FunctionPolicy()
        {
            chatPolicy = new ChatPolicy();
        }
        public bool UseNoteMail { get; set; }

        public bool UseConference { get; set; }

        public bool UsePubsubCircle { get; set; }

        public ChatPolicy chatPolicy { get; set; }

        public bool UseSiteNameConfig { get; set; }

        public bool UseOrgUnfoldConfig { get; set; }

        public String ExcludeExtension { get; set; }

        public bool UseSSOLogin { get; set; }
    }

    public class ProfileVisiblePolicy
    {
        public bool allowed { get; set; }

        public string visibleProfileItems { get; set; }
    }

    public class ChatPolicy
    {
        public bool AttachSizeLimit { get; set; }

        public int MaxAttachSize { get; set; }

    }

    public class XmppInfo
    {
        public string XmppDomain { get; set; }

        public string XmppHost { get; set; }

        public string Resource { get; set; }
    }

    public class MyUserInfo
    {
        public string UserId { get; set; }

        public string UserName { get; set; }

        public string LoginId { get; set; }

        public string RepId { get; set; }
    }

    public class MyCompanyInfo
    {
        public string CompanyId { get; set; }

        public string CompanyName { get; set; }

        public string DomainName { get; set; }
    }

    public class StartArgumentsInfo
    {
        public System.Collections.Generic.Dictionary<string, string> ArgumentDictionary { get; set; }
    }

    /// <summary>
    /// Tracks note-mail windows. The main window is kept separately, while other windows are kept
    /// by name in windowMap and in opening order in windowRecent, and that order drives eviction in
    /// getRecycleWindow. Write windows have their own list.
    /// </summary>
    public class NoteWindowProcessManager
    {
        private const int MAX_NOTE_COUNT = 15;

        protected Hashtable windowMap = new Hashtable();
        protected List<NoteMailChromWindow> windowRecent = new List<NoteMailChromWindow>();
        protected List<NoteMailChromWindow> writeWindow = new List<NoteMailChromWindow>();

        protected NoteMailChromWindow noteMailMain;

        public void setWriteWindow(NoteMailChromWindow win)
        {
            writeWindow.Add(win);
        }

        public void removeWriteWindow(NoteMailChromWindow win)
        {
            writeWindow.Remove(win);
        }

        /// <summary>
        /// A MAIN window replaces noteMailMain and its name is ignored. Any other window is
        /// registered under name, and a name already present makes Hashtable.Add throw
        /// ArgumentException.
        /// </summary>
        public void setWindow(string name, NoteMailChromWindow win)
        {
            if (win.GetWindowType() == NoteMailChromWindow.WindowType.MAIN)
            {
                noteMailMain = win;
            }
            else
            {
                windowMap.Add(name, win);
                windowRecent.Add(win);
            }
        }

        public List<NoteMailChromWindow> GetAllWindows()
        {
            return windowRecent;
        }

        public List<NoteMailChromWindow> GetAllWriteWindows()
        {
            return writeWindow;
        }

        /// <summary>
        /// Returns the main window for the note-mail app name, or an existing window with this
        /// name. Otherwise it returns null so the caller can create one, first closing the oldest
        /// tracked window if more than MAX_NOTE_COUNT are open. With 16 windows, the one at index 0
        /// is dropped, leaving 15, and at most one window is evicted per call.
        /// </summary>
        public NoteMailChromWindow getRecycleWindow(string name)
        {
            do
            {
                if (name.Equals(UrlManager.APP_NOTEMAIL))
                {
                    return noteMailMain;
                }

                NoteMailChromWindow win = getWindow(name);
                if (win != null)
                {
                    return win;
                }

                if (windowRecent.Count > MAX_NOTE_COUNT)
                {
                    win = windowRecent[0];
                    // The map entry is removed under the window's GetReqeustURL() value, so it
                    // only matches when the window was registered under that value as its name.
                    windowMap.Remove(win.GetReqeustURL());
                    windowRecent.Remove(win);
                    // The close is queued through the window's own BeginInvoke rather than run on
                    // the calling thread.
                    win.BeginInvoke((EventHandler)delegate
                    {
                        win.CloseSignalEvent(null);
                    });
                }
            } while (false);
            return null;
        }

        public NoteMailChromWindow getWindow(string name)
        {
            if (name.Equals(UrlManager.APP_NOTEMAIL))
            {
                return noteMailMain;
            }
            return windowMap[name] as NoteMailChromWindow;
        }

        public void removeWindow(string name)
        {
            if (name.Equals(UrlManager.APP_NOTEMAIL))
            {
                noteMailMain = null;
            } else
            {
                // An unknown name looks up null, so neither collection changes.
                windowRecent.Remove(windowMap[name] as NoteMailChromWindow);
                windowMap.Remove(name);
            }
            
        }
    }

    /// <summary>
    /// Caches one bitmap per name. Adding a name twice throws, and an unknown name returns null.
    /// </summary>
    public class ConnectIconManager
    {
        protected Hashtable mConnectIconMap = new Hashtable();

        public void setConnectBitmap(string name, BitmapSource bs )
        {
            mConnectIconMap.Add(name, bs);
        }

        public BitmapSource getConnectBitmap(string name)
        {
            return mConnectIconMap[name] as BitmapSource;
        }
    }

    /// <summary>
    /// Stores each URL as its own value. getDownloadRequest returns "none" for a null or empty url,
    /// the url itself once added, and null otherwise. Adding the same url twice throws until it is
    /// removed.
    /// </summary>
    public class UserImageDownloadManager
    {
        protected Hashtable mDownloadMap = new Hashtable();

        public void addDownloadRequest(string url )
        {
            mDownloadMap.Add(url, url);
        }

        public void removeDownloadRequest(string url)
        {
            mDownloadMap.Remove(url);
        }

        public string getDownloadRequest(string url)
        {
            if( url == null || url.Equals(""))
            {
                return "none";
            }
            return mDownloadMap[url] as string;
        }
    }

    /// <summary>
    /// Same registry as UserImageDownloadManager but without the empty-url check, so a null url
    /// throws from the Hashtable indexer.
    /// </summary>
    public class MetaUrlReqManager
    {
        protected Hashtable mDownloadMap = new Hashtable();

        public void addDownloadRequest(string url)
        {
            mDownloadMap.Add(url, url);
        }

        public void removeDownloadRequest(string url)
        {
            mDownloadMap.Remove(url);
        }

        public string getDownloadRequest(string url)
        {
            return mDownloadMap[url] as string;
        }
    }
}
