namespace GroupOffice.Main
{
    /// <summary>
    /// Values are explicit, ORG 0 through TODAY 3; Alim keeps its mixed-case name.
    /// </summary>
    public enum TabType
    {
        /** 조직도 */
        ORG = 0,
        /** 채팅 */
        CHAT = 1,
        /** 알림톡 */
        Alim = 2,

        /** 오늘 */
        TODAY = 3
    }
}
