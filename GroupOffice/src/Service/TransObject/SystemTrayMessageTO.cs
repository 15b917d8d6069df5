/*
 * Carries the title and text of one system-tray notification.
 */
namespace GroupOffice.Service.TransObject
{
    public class SystemTrayMessageTO
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }
}
