// Stand-in for CefSharp.WinForms (CefSharp.WinForms.dll): the WinForms ChromiumWebBrowser as GroupOffice's
// note-mail form uses it. There is no Chromium behind it: it shows an empty view (see CefSharp.cs).
using System;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private readonly IBrowser mBrowser = new NoBrowser();

        // no page loads (see CefSharp.cs)
        public ChromiumWebBrowser(string address)
        {
        }

        public IContextMenuHandler MenuHandler { get; set; }

        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;

        public void Load(string url)
        {
        }

        public IBrowser GetBrowser()
        {
            return mBrowser;
        }
    }
}
