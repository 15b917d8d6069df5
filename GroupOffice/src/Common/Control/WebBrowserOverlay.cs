using System.Windows;
using System.Windows.Controls;

namespace GroupOffice.Common.Control
{
    // A borderless window that holds a WebBrowser over the placement element of its owner window
    // (a WebBrowser inside a WPF window with custom chrome is not drawn): it follows the element's place and size.
    public class WebBrowserOverlay : Window
    {
        private FrameworkElement mPlacementTarget;

        public WebBrowser WebBrowser
        {
            get { return (WebBrowser)Content; }
        }

        public WebBrowserOverlay(FrameworkElement placementTarget, bool showInTaskbar)
        {
            mPlacementTarget = placementTarget;
            Window owner = Window.GetWindow(placementTarget);

            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = showInTaskbar;
            Content = new WebBrowser();

            // The overlay follows the owner's moves and the target's resizes. It closes with the
            // owner, so it never stays behind on its own.
            owner.LocationChanged += (s, e) => OnSizeLocationChanged();
            mPlacementTarget.SizeChanged += (s, e) => OnSizeLocationChanged();
            owner.Closed += (s, e) => Close();

            // A WPF window cannot take as Owner a window that has never been shown. Until the
            // owner is visible, the first show waits for its SourceInitialized.
            if (owner.IsVisible)
            {
                InitialShow(owner);
            }
            else
            {
                owner.SourceInitialized += (s, e) => InitialShow(owner);
            }
        }

        private void InitialShow(Window owner)
        {
            Owner = owner;
            Show();
            OnSizeLocationChanged();
        }

        private void OnSizeLocationChanged()
        {
            // A target that is not connected to a presentation source cannot be mapped by
            // TranslatePoint, so the move is skipped.
            if (PresentationSource.FromVisual(mPlacementTarget) == null)
            {
                return;
            }
            // The offset is in owner coordinates and is added to the owner's position. For
            // example, owner Left 100 plus offset.X 20 gives Left 120.
            Point offset = mPlacementTarget.TranslatePoint(new Point(), Owner);
            Left = Owner.Left + offset.X;
            Top = Owner.Top + offset.Y;
            Width = mPlacementTarget.ActualWidth;
            Height = mPlacementTarget.ActualHeight;
        }
    }
}
