/*
 * Possible results of an XMPP connection attempt, starting from None.
 */
namespace GroupOffice.Service
{
    public enum XmppConnectionResult
    {
        None,
        StartSession,
        AUTH_ERROR,
        SOCKET_ERROR,
        ALEADY
    }
}
