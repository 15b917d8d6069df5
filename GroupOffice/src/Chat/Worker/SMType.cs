namespace GroupOffice.Chat.Worker
{
    /// <summary>
    /// 진행 상태(ReportStatus)를 받는 곳
    /// </summary>
    public enum SMType
    {
        /// <summary>
        /// The only member, so it has the underlying value 0 and equals default(SMType).
        /// </summary>
        Window
    }
}
