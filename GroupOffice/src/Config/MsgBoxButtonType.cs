/*
 * Button sets a message box can offer, from OK up to RETRYDEL.
 */
namespace GroupOffice.Config
{
    public enum MsgBoxButtonType
    {
        OK,

        OKCANCEL,

        YES,

        YESNO,

        RETRYDEL
    }
}
