// Stand-in for CefSharp.Wpf (CefSharp.Wpf.dll): the WPF ChromiumWebBrowser as GroupOffice's note-mail window
// uses it. There is no Chromium behind it: it shows an empty view (see CefSharp.cs).
using System;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : ContentControl, IWebBrowser
    {
        private readonly IBrowser mBrowser = new NoBrowser();

        public string Address { get; set; }

        public IContextMenuHandler MenuHandler { get; set; }

        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;
        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public IBrowser GetBrowser()
        {
            return mBrowser;
        }

        // window messages of the hosting window (the real control hooks them for keyboard and IME input)
        protected virtual IntPtr SourceHook(IntPtr hWnd, int message, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            return IntPtr.Zero;
        }
    }
}
