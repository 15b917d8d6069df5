/*
 * Adds drag-to-pan and wheel zoom requests to a ScrollViewer. Pressing the left button inside the
 * viewport captures the mouse and records the point. Each move then scrolls by the opposite of the
 * pointer's change, so the content follows the drag, and releasing the button ends capture. Wheel
 * steps are reported to a listener as Expand or Reduce, and the viewer's own wheel scrolling is
 * suppressed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GroupOffice.ImageViewer.Control
{
    class ImageMove
    {
        /// <summary>
        /// Null whenever no drag is in progress; OnMouseMove pans only while it has a value.
        /// </summary>
        private Point? lastDragPoint;
        private ScrollViewer scrollViewer;

        public ScrollViewMouseWheel ScrollViewMouseWheelListener;

        public interface ScrollViewMouseWheel
        {
            void MuseWheel(ImageChangeType type);
        }
        public ImageMove(ScrollViewer scrollViewer)
        {
            this.scrollViewer = scrollViewer;
            scrollViewer.MouseLeftButtonUp += OnMouseLeftButtonUp;
            // The release handler is attached to both the bubbling and preview events; running it
            // twice leaves the same state.
            scrollViewer.PreviewMouseLeftButtonUp +=
                    OnMouseLeftButtonUp;
            scrollViewer.PreviewMouseLeftButtonDown +=
                    OnMouseLeftButtonDown;
            scrollViewer.MouseMove += OnMouseMove;
            scrollViewer.PreviewMouseWheel += OnScrollViewerMouseWheel;
        }
        private void OnScrollViewerMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Only deltas of exactly +120 or -120 become zoom requests, and other deltas are
            // ignored. Every wheel event is still marked handled, so the ScrollViewer never
            // scrolls on the wheel.
            if (e.Delta == 120)
            {
                if (ScrollViewMouseWheelListener != null)
                {
                    ScrollViewMouseWheelListener.MuseWheel(ImageChangeType.Expand);
                }

            }
            else if (e.Delta == (-120))
            {
                if (ScrollViewMouseWheelListener != null)
                {
                    ScrollViewMouseWheelListener.MuseWheel(ImageChangeType.Reduce);
                }
            }
            e.Handled = true;
        }
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            scrollViewer.Cursor = Cursors.Arrow;
            scrollViewer.ReleaseMouseCapture();
            lastDragPoint = null;
        }
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(scrollViewer);
            // Presses outside the viewport, such as on the scroll bars, do not start a drag.
            if (p.X <= scrollViewer.ViewportWidth && p.Y < scrollViewer.ViewportHeight)
            {
                scrollViewer.Cursor = Cursors.SizeAll;
                lastDragPoint = p;
                Mouse.Capture(scrollViewer);
            }
        }
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (lastDragPoint.HasValue)
            {
                Point posNow = e.GetPosition(scrollViewer);
                // Example: the pointer moves from (100, 50) to (110, 45), so dX is 10 and dY is
                // -5. The horizontal offset drops by 10 and the vertical offset rises by 5.
                double dX = posNow.X - lastDragPoint.Value.X;
                double dY = posNow.Y - lastDragPoint.Value.Y;
                lastDragPoint = posNow;
                scrollViewer.ScrollToHorizontalOffset(
                        scrollViewer.HorizontalOffset - dX);
                scrollViewer.ScrollToVerticalOffset(
                        scrollViewer.VerticalOffset - dY);
            }
        }
        /// <summary>
        /// Same effect as assigning the public listener field directly.
        /// </summary>
        public void SetScrollViewMouseWheel(ScrollViewMouseWheel scrollViewMouseWheel)
        {
            this.ScrollViewMouseWheelListener = scrollViewMouseWheel;
        }
    }
}
