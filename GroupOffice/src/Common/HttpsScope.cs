namespace GroupOffice.Common
{
    /// <summary>
    /// LOGIN is the zero value, so an unset scope covers the login screen only.
    /// </summary>
    public enum HttpsScope
    {
        /** Login 화면 제어 */
        LOGIN,

        /** 모든 화면 제어 */
        ALL
    }
}
