namespace GroupOffice.Service
{
    /// <summary>
    /// Conflict is the zero value and the default for an unset field.
    /// </summary>
    public enum XmppConnectionCloseType
    {
        /** 중복 로그인, 중복 접속 */
        Conflict,

        /** 서버에서 Connection Close */
        Close,        
    }
}
