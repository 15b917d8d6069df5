/*
 * String constants that callers compare against a reply's code or name with Equals, so every code
 * is text and never a number.
 */
namespace GroupOffice.Common
{
    // Result codes. ERR_S_* and SUCCESS are the codes the server sends in a reply's "code" (HTTP status);
    // EXP_NAME_* are the names it sends in "name"; ERR_C_* / ERR_X_* are the client's own.
    public class GOExCode
    {
        /// <summary>
        /// Compared as a string, e.g. result.code.Equals(GOExCode.SUCCESS) in completion handlers.
        /// </summary>
        public const string SUCCESS = "200";

        /// <summary>
        /// These four are the standard HTTP meanings: bad request, unauthorized, forbidden and
        /// upgrade required.
        /// </summary>
        public const string ERR_S_BAD_REQUEST = "400";
        public const string ERR_S_UNAUTHORIZED = "401";
        public const string ERR_S_FORBIDDEN = "403";
        public const string ERR_S_UPGRADE = "426";

        /// <summary>
        /// The letter prefix keeps client codes apart from the numeric server codes, so a single
        /// code field can hold either kind.
        /// </summary>
        public const string ERR_C_SYSTEM = "C000";
        public const string ERR_C_WORKFLOW = "C001";
        public const string ERR_C_WORK_CANCEL = "C002";
        public const string ERR_C_JSONPARSER = "C003";
        public const string ERR_C_HTTPWEBREQUEST = "C004";
        public const string ERR_C_SERVER_NOTALLOWMETHOD = "C005";
        public const string ERR_C_DOWNLOAD_FAIL = "C006";
        public const string ERR_C_SQL = "C007";
        public const string ERR_C_UPDATE_REQ = "C008";
        public const string ERR_C_OTP = "C009";
        public const string ERR_C_OTP_FAIL = "C010";
        public const string ERR_C_SSO_FAIL = "C011";
        public const string ERR_C_CERT = "C012";
        public const string ERR_C_CERT_REDIRECT = "C013";
        public const string ERR_C_INVALID_FILE_NAME = "C014";
        public const string ERR_C_LIMIT_FILE_EXTENSION = "C015";

        /// <summary>
        /// A separate X prefix keeps this code apart from both the server codes and the C codes.
        /// </summary>
        public const string ERR_X_UNAUTH = "X001";

        /// <summary>
        /// Dotted names are matched as exact strings against the reply's name.
        /// </summary>
        public const string EXP_NAME_UNAUTHENTICATED = "common.unauthenticated";
        public const string EXP_NAME_UNAUTHORIZED = "common.unauthorized";
        public const string EXP_NAME_FORBIDDEN = "common.forbidden";
        public const string EXP_NAME_INVALID_LOGIN = "common.invalid.login";
        public const string EXP_NAME_SERVER_UPGRADE = "common.server.upgrade";
        public const string EXP_NAME_UNAVAILABLE_MEMBER = "common.unavailable.member";
        public const string EXP_NAME_EXCEEDS_COMPANY_QUOTA = "common.exceeds.company.quota";
        public const string EXP_NAME_LIMIT_FILE_EXTENSION = "common.limit.file.extension";
    }
}
