// Stand-in for CefSharp (CefSharp.dll / CefSharp.Core.dll): only the types and members that GroupOffice's
// note mail uses. No Chromium renderer is behind them: browsers built on these show an empty view,
// scripts go nowhere and no page loads, so no frame or console events are raised.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CefSharp
{
    public static class Cef
    {
        private static readonly ICookieManager mCookieManager = new CookieStore();

        public static ICookieManager GetGlobalCookieManager()
        {
            return mCookieManager;
        }
    }

    public interface ICookieManager
    {
        Task<bool> SetCookieAsync(string url, Cookie cookie);
    }

    // The browser's cookie store: there is no browser to read the cookies, so they are dropped.
    internal class CookieStore : ICookieManager
    {
        public Task<bool> SetCookieAsync(string url, Cookie cookie)
        {
            return Task.FromResult(true);
        }
    }

    public class Cookie
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Domain { get; set; }
        public string Path { get; set; }
        public bool Secure { get; set; }
        public bool HttpOnly { get; set; }
        public DateTime? Expires { get; set; }
        public DateTime Creation { get; set; }
    }

    public class ConsoleMessageEventArgs : EventArgs
    {
        public string Message { get; set; }
        public string Source { get; set; }
        public int Line { get; set; }
    }

    public class FrameLoadStartEventArgs : EventArgs
    {
        public string Url { get; set; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public string Url { get; set; }
        public int HttpStatusCode { get; set; }
    }

    public interface IWebBrowser
    {
        IBrowser GetBrowser();
    }

    public interface IBrowser
    {
        IBrowserHost GetHost();
        IFrame MainFrame { get; }
    }

    public interface IBrowserHost
    {
        void SendKeyEvent(int message, int wParam, int lParam);
    }

    public interface IFrame
    {
        void ExecuteJavaScriptAsync(string code);
    }

    public interface IContextMenuParams
    {
    }

    public interface IMenuModel
    {
        bool Clear();
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
    }

    public static class WebBrowserExtensions
    {
        // methodName(arg1, arg2, ...) with each argument written as a JavaScript string literal.
        public static void ExecuteScriptAsync(this IWebBrowser browser, string methodName, params object[] args)
        {
            List<string> literals = new List<string>();
            foreach (object arg in args)
            {
                literals.Add(arg == null ? "null"
                    : "\"" + arg.ToString().Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"");
            }
            browser.ExecuteScriptAsync(methodName + "(" + string.Join(", ", literals) + ");");
        }

        public static void ExecuteScriptAsync(this IWebBrowser browser, string script)
        {
            browser.GetBrowser().MainFrame.ExecuteJavaScriptAsync(script);
        }
    }

    // The browser behind a stand-in ChromiumWebBrowser: there is none, so input and scripts are dropped.
    internal class NoBrowser : IBrowser, IBrowserHost, IFrame
    {
        public IBrowserHost GetHost() { return this; }
        public IFrame MainFrame { get { return this; } }
        public void SendKeyEvent(int message, int wParam, int lParam) { }
        public void ExecuteJavaScriptAsync(string code) { }
    }
}
