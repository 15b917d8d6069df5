namespace GroupOffice.Common.Server
{
    /// <summary>
    /// Server addresses: the base URLs built from the settings (InitProtocal, Host, HostContext) and the login state
    /// (https), and the paths the workers add to GetServerContext().
    /// </summary>
    class UrlManager
    {
        public const string URL_VERSION = "/api/messenger/version";
        public const string URL_LOGIN_CONFIG = "/api/login/config";
        public const string URL_LOGIN = "/api/login";
        public const string URL_OTP_LOGIN = "/api/login/otp";
        public const string URL_SSO_LOGIN = "/api/login/sso";
        public const string URL_CHECK_CERT = "/api/login/cert";
        public const string URL_LOGOUT = "/api/logout";
        public const string URL_USER_SESSION = "/api/user/session";

        public const string URL_DEPARTMENT = "/api/messenger/org/depts";
        public const string URL_USERS = "/api/messenger/org/users";
        public const string URL_RELATION_ORG = "/api/messenger/org/relation";
        public const string URL_POSITION_LIST = "/api/messenger/org/positions";
        public const string URL_PROFILE_VISIBLE_ITEMS = "/api/messenger/profile/visible";
        public const string URL_USER_FAVORITE = "/api/messenger/favorite";
        public const string URL_APNS_TOKENS = "/api/messenger/apns/tokens";
        public const string URL_MESSENGER_LINKS = "/api/messenger/links";
        public const string URL_MOBILE_BASE_CONFIG = "/api/mobile/config";

        public const string URL_MY_NEWS = "/api/home/mynews";
        public const string URL_HOME_MENU = "/api/home/menu";
        public const string ULR_HOME_NOTI_NEW = "/api/home/noti/new";
        public const string URL_NOTI = "/api/noti";
        public const string URL_NOTI_COUNT = "/api/noti/count";
        public const string URL_MY_NOTI = "/api/noti/my";
        public const string ULR_MY_NOTI_READALL = "/api/noti/my/readall";
        public const string URL_NOTEMAIL_NEWCOUNT = "/api/notemail/newcount";

        public const string URL_CHAT_CONFIG = "/api/chat/config";
        public const string URL_CHAT_LIST = "/api/chat/list";
        public const string URL_SEARCH_CHAT_LIST = "/api/chat/list/search";
        public const string URL_CHAT_BUDDY = "/api/chat/buddy";
        public const string URL_CHAT_ROOM = "/api/chat/room";
        public const string URL_CHAT_ROOMS = "/api/chat/rooms";
        public const string URL_CHAT_PUB = "/api/chat/pub";
        public const string URL_CHAT_MEMBERS = "/api/chat/members";
        public const string URL_CHAT_FILES = "/api/chat/files";
        /// <summary>
        /// A path segment without a leading slash, added after a room path rather than used on its
        /// own.
        /// </summary>
        public const string URL_ROOM_RENAME_SUB = "name";

        // web pages (opened in the browser / GOGate)
        public const string URL_ALRIM_SETTING = "/app/noti/setting";
        public const string MAIL_BASIC_URL = "/app/mail";
        public const string APP_NOTEMAIL = "/app/notemail";

        /// <summary>{http|https}://{siteUrl}</summary>
        public static string getServerURL(bool isHttpsConnect, string siteUrl)
        {
            return (isHttpsConnect ? "https://" : "http://") + siteUrl;
        }

        /// <summary>{http|https}://{Host}: https when the login config says all requests go https, or the host was given with https.</summary>
        public static string getDefaultServerURL()
        {
            // https is used when the login reports https with scope ALL, or when the configured
            // protocol is exactly "https". The comparison is case-sensitive, so "HTTPS" does not
            // match.
            bool isHttpsConnect = (ApplicationCommonData.data.IsHttps && ApplicationCommonData.data.HttpsScope == HttpsScope.ALL)
                || "https".Equals(ApplicationConfigData.GetConfig().GetInitProtocal());
            return getServerURL(isHttpsConnect, ApplicationConfigData.GetConfig().GetHost());
        }

        /// <summary>The prefix of every request: getDefaultServerURL() + HostContext ("/ctx" or empty).</summary>
        public static string GetServerContext()
        {
            // HostContext must start with "/" or be empty. A null context adds nothing, because
            // string concatenation treats null as empty.
            return getDefaultServerURL() + ApplicationConfigData.GetConfig().GetHostContext();
        }

        /// <summary>The context name alone ("ctx", without the slash), for URLs on another site (GOGate).</summary>
        public static string GetHostContext()
        {
            string context = ApplicationConfigData.GetConfig().GetHostContext();
            // Every leading slash is trimmed, so "/ctx" and "//ctx" both give "ctx", and null
            // gives "".
            return context == null ? "" : context.TrimStart('/');
        }
    }
}
