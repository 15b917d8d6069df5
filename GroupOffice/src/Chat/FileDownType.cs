namespace GroupOffice.Chat
{
    /// <summary>
    /// Values are pinned, DOWNFILE 0 and UPFILE 1, independent of member order.
    /// </summary>
    public enum FileDownType
    {
        /** Down File */
        DOWNFILE = 0,

        /** UP File */
        UPFILE = 1
    }
}
