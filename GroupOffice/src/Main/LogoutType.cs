namespace GroupOffice.Main
{
    /// <summary>
    /// LOGOUT is the zero value; later members shift if one is inserted above them.
    /// </summary>
    public enum LogoutType
    {
        /** 로그아웃 */
        LOGOUT,

        /** 다시 로그인 */
        RELOGIN,

        /** Server 삭제 시 */
        SERVER_INIT,

        /** 종료 */
        EXIT
    }
}
