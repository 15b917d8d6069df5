namespace GroupOffice.Main
{
    /// <summary>
    /// Values are explicit, so LOGIN stays 1 and UNLOCK stays 3 if members are reordered.
    /// </summary>
    public enum ContextMenuType
    {
        /// <summary>
        /// 로그아웃
        /// </summary>
        TYPE_LOGOUT = 0,

        /// <summary>
        /// 로그인
        /// </summary>
        TYPE_LOGIN = 1,
        /// <summary>
        /// 잠금
        /// </summary>
        TYPE_LOCK = 2,
        /// <summary>
        /// 잠금해제
        /// </summary>
        TYPE_UNLOCK = 3
    }
}
