namespace GroupOffice.Organization
{
    /// <summary>
    /// Internal, with no access modifier; ADD_FAV_MEM is the zero value and the default.
    /// </summary>
    enum MemberEventMessageType
    {
        /** 즐겨찾기 추가 */
        ADD_FAV_MEM,

        /** 즐겨찾기 제거 */
        DEL_FAV_MEM,

        /** 즐겨찾기 Flag 제어 */
        UPDATE_FAV_FLAG,

        /** Reload 즐겨찾기 리스트 */
        REFLASH_FAV
    }
}
