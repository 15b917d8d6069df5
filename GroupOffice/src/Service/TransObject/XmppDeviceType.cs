/*
 * XMPP client device kinds with fixed values 0 to 3, All being 3.
 */
namespace GroupOffice.Service.TransObject
{
    public enum XmppDeviceType
    {
        PC = 0,
        Mobile = 1,
        Web = 2,
        All = 3
    }
}
