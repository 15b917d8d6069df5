/*
 * Holds the three filter choices for the Today mail view: box, read state and term.
 */
namespace GroupOffice.Config.Today
{
    public enum TodayMailBox
    {
        ALL,

        RECEIVE
    }

    public enum TodayMailIsRead
    {
        UNREAD,

        ALL
    }

    public enum TodayMailTerm
    {
        ALLDAY,

        TODAY
    }
}
