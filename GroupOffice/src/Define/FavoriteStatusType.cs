/*
 * Favorite off/on flag, with Description codes "0" and "1" respectively.
 */
using System.ComponentModel;

namespace GroupOffice.Define
{

    public enum FavoriteStatusType
    {
        [Description("0")]
        Off,

        [Description("1")]
        On
    }
}
