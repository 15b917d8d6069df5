/*
 * Implements zoom and fit modes for an image viewer by changing the Image's Stretch, the Viewbox
 * size and a ScaleTransform. chageStatus first turns a Reduce or FitImage request that has hit a
 * limit into another mode. It applies the mode through SetViewModeChange and returns the mode
 * actually used, which callers can pass on for button states. Expand and Reduce step the scale by
 * 0.1, leaving uniform fit first; FitImage sizes the Viewbox to the scroll viewer and OriginImage
 * sizes it to the source. When the content extent changes, the scroll position is recentered.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GroupOffice.ImageViewer.Control
{
    class ImageTransform
    {
        private Window Window;
        private ScrollViewer ScrollViewer;
        private Viewbox ViewBox;
        private Image ImageElement;
        private ScaleTransform ScaleTransform;

        public ImageTransform(FrameworkElement imageElement, Window window, ScrollViewer scrollViewer, Viewbox viewBox, ScaleTransform scaleTransform)
        {
            this.Window = window;
            this.ViewBox = viewBox;
            this.ScrollViewer = scrollViewer;
            // The element is cast to Image, so passing any other element throws
            // InvalidCastException.
            this.ImageElement = (Image)imageElement;
            this.ScaleTransform = scaleTransform;
            this.ScrollViewer.ScrollChanged += new ScrollChangedEventHandler(ScrollViewerScrollChanged);
        }

        private void ScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Recenters by scrolling to half the scrollable range; a scrollable width of 400 gives
            // a horizontal offset of 200.
            if (e.ExtentWidthChange != 0)
            {
                ScrollViewer.ScrollToHorizontalOffset(ScrollViewer.ScrollableWidth / 2);
            }
            if (e.ExtentHeightChange != 0)
            {
                ScrollViewer.ScrollToVerticalOffset(ScrollViewer.ScrollableHeight / 2);
            }
        }

        public ImageChangeType chageStatus(ImageChangeType type)
        {
            if (type == ImageChangeType.Reduce)
            {
                // A Reduce whose next step would reach scale 1.0 or below becomes a mode switch
                // instead. It becomes OriginImage when the Viewbox fits inside the viewer in both
                // dimensions, otherwise FitImage. Example: ScaleX 1.05 gives 0.95, which switches.
                if ((ScaleTransform.ScaleX - 0.1) <= 1.0)
                {
                    if (ViewBox.ActualHeight <= ScrollViewer.ActualHeight && ViewBox.ActualWidth <= ScrollViewer.ActualWidth)
                    {
                        type = ImageChangeType.OriginImage;
                    }
                    else
                    {
                        type = ImageChangeType.FitImage;
                    }
                }
            }
            else if (type == ImageChangeType.FitImage)
            {
                // A fit request for an image whose natural size already fits the viewer shows it
                // at natural size rather than stretched up to fill.
                if (ImageElement.Source.Height <= ScrollViewer.ActualHeight && ImageElement.Source.Width <= ScrollViewer.ActualWidth)
                {
                    type = ImageChangeType.OriginImage;
                }
            }
            SetViewModeChange(type);
            System.Console.WriteLine("반환타입=" + type);
            return type;
        }
        public void SetViewModeChange(ImageChangeType type)
        {
            switch (type)
            {
                case ImageChangeType.Expand:
                    changeUniformToNone();
                    // Expand has no upper limit on the scale.
                    ScaleTransform.ScaleX += 0.1;
                    ScaleTransform.ScaleY += 0.1;
                    break;
                case ImageChangeType.Reduce:
                    changeUniformToNone();
                    // The scale is never lowered below 1.0 here; at 1.05 the step would give 0.95,
                    // so the scale stays unchanged.
                    if ((ScaleTransform.ScaleX - 0.1) >= 1.0)
                    {
                        ScaleTransform.ScaleX -= 0.1;
                        ScaleTransform.ScaleY -= 0.1;
                    }
                    ImageElement.Stretch = Stretch.None;
                    break;
                case ImageChangeType.FitImage:
                    ImageElement.Stretch = Stretch.Uniform;
                    ScaleTransform.ScaleX = 1;
                    ScaleTransform.ScaleY = 1;
                    // The Viewbox takes the viewer's actual size, and the image is stretched
                    // uniformly inside it with the scale reset to 1.
                    ViewBox.Width = ScrollViewer.ActualWidth;
                    ViewBox.Height = ScrollViewer.ActualHeight;
                    break;
                case ImageChangeType.OriginImage:
                    // The Viewbox takes the source size with no stretch and scale 1, which shows
                    // the image at its natural size.
                    ViewBox.Width = ImageElement.Source.Width;
                    ViewBox.Height = ImageElement.Source.Height;
                    ImageElement.Stretch = Stretch.None;
                    ScaleTransform.ScaleX = 1;
                    ScaleTransform.ScaleY = 1;
                    break;
            }
        }

        /*
         * 이미지의 보이는 모드에서 원래 모드로 간다. 
         * 확대->축소 -> 원래모드
         * */
        private void changeUniformToNone()
        {
            // Acts only in fit mode: the Viewbox switches to the source size with no stretch. When
            // the source is larger than the fitted box in either dimension, the scale keeps the
            // image the size it appeared before. Otherwise the scale is left unchanged.
            if (ImageElement.Stretch == Stretch.Uniform)
            {
                double restoreViewBoxWidth = ViewBox.Width;
                double restoreViewBoxHeight = ViewBox.Height;
                ViewBox.Width = ImageElement.Source.Width;
                ViewBox.Height = ImageElement.Source.Height;
                ImageElement.Stretch = Stretch.None;
                if (ViewBox.Width > restoreViewBoxWidth || ViewBox.Height > restoreViewBoxHeight)
                {
                    // Both branches give the smaller of the box-to-source ratios. Example: a
                    // 2000x1000 source in an 800x600 box has ratios 0.4 and 0.6, so the else
                    // branch gives 1 - 1200/2000 = 0.4. A following Expand then raises it to 0.5.
                    if ((restoreViewBoxWidth / ViewBox.Width) > (restoreViewBoxHeight / ViewBox.Height))
                    {
                        double scale = (ViewBox.Height - restoreViewBoxHeight) / ViewBox.Height;
                        double scaleTempfinal = 1 - scale;
                        ScaleTransform.ScaleX = scaleTempfinal;
                        ScaleTransform.ScaleY = scaleTempfinal;
                    }
                    else
                    {
                        double scale = (ViewBox.Width - restoreViewBoxWidth) / ViewBox.Width;
                        double scaleTempfinal = 1 - scale;
                        ScaleTransform.ScaleX = scaleTempfinal;
                        ScaleTransform.ScaleY = scaleTempfinal;
                    }
                }
            }
        }
    }
}
