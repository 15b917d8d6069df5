/*
 * Pairs a menu with its display name; a plain holder with no data contract attributes.
 */
namespace GroupOffice.Today.TransObject
{
    class TodayDownlodingTO
    {
        public MobileMenu mobileMenu { set; get; }
        public string localViewName { set; get; }

        public TodayDownlodingTO(MobileMenu mobileMenu, string localViewName)
        {
            this.mobileMenu = mobileMenu;
            this.localViewName = localViewName;
        }
    }
}
