namespace GroupOffice.Define
{
    /// <summary>
    /// SEARCH is 0, so an unset value means search rather than history.
    /// </summary>
    public enum NextChatHistoryType
    {
        /** 대화 검색 */
        SEARCH,
        /** 대화 내용 창 */ HISTORY
    }
}
