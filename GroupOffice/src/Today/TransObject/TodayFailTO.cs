/*
 * Holds a menu and its display name; same shape as TodayDownlodingTO, but a separate type.
 */
namespace GroupOffice.Today.TransObject
{
    class TodayFailTO
    {
        public MobileMenu mobileMenu { set; get; }
        public string localViewName { set; get; }

        public TodayFailTO(MobileMenu mobileMenu, string localViewName)
        {
            this.mobileMenu = mobileMenu;
            this.localViewName = localViewName;
        }
    }
}
