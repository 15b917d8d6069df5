/*
 * Favorite off or on, tagged with Description codes "0" and "1".
 */
namespace GroupOffice.Define
{
    public enum FavoriteStatusType
    {
        [System.ComponentModel.Description("0")]
        Off,
        [System.ComponentModel.Description("1")]
        On
    }
}
