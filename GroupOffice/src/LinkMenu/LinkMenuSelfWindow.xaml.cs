using System;
using System.Windows;
using System.Windows.Controls;

using GroupOffice.Common;
using GroupOffice.Common.BaseWindow;
using GroupOffice.Common.Control;
using GroupOffice.Common.Server;

namespace GroupOffice.LinkMenu
{
    public partial class LinkMenuSelfWindow : BaseWindow
    {
        private string Title;

        public LinkMenuSelfWindow(
            string title, string url, int width, int height)
        {
            InitializeComponent();

            this.Width = width;
            this.Height = height;

            Title = title;

            WebBrowserOverlay overlay = new WebBrowserOverlay(_webBrowserPlacementTarget, false);
            WebBrowser webbrowser = overlay.WebBrowser;

            Uri uri = new Uri(UrlManager.getDefaultServerURL());
            System.Net.CookieCollection cookieCollection = ApplicationCommonData.data.CookieContainer.GetCookies(uri);
            foreach (System.Net.Cookie cookie in cookieCollection)
            {
                Application.SetCookie(uri, cookie.ToString());
            }

            if (!url.ToUpper().Contains("HTTP://") && !url.ToUpper().Contains("HTTPS://"))
            {
                url = "http://" + url;
            }

            GroupOffice.Util.Logger.writeDebug("LinkMenuSelfWindow url=" + url);
            webbrowser.Navigate(new Uri(url));
        }

        /// <summary>
        /// The custom title bar shows the title passed to the constructor, then the base content is
        /// added.
        /// </summary>
        protected override void SetOnTitleLeft(ContentPresenter presenter)
        {
            SetTitleText(this.Title, presenter);
            base.SetOnTitleLeft(presenter);
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            initializeBaseWindow();

            SetParentWindowSidePosition();
        }
    }
}
