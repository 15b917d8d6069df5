/*
 * XMPP presence states pinned to values: online 0, offline 1, away 2.
 */
namespace GroupOffice.Service.TransObject
{
    public enum XmppPresenceType
    {
        Online = 0,
        Offline = 1,
        Away = 2
    }
}
