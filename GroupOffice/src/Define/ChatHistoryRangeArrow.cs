namespace GroupOffice.Define
{
    /// <summary>
    /// center is the zero value, so an unset arrow means center.
    /// </summary>
    public enum ChatHistoryRangeArrow
    {
        /** 화살표 - 가운데 */
        center,

        /** 화살표 - 위 */
        up,

        /** 화살표 - 아래 */
        down
    }
}
