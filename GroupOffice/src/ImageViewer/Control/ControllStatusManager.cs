/*
 * Sets the enabled state of an image viewer's reduce, fit and original-size controls from the last
 * view change passed to sendChanged. Each change type maps to a fixed pattern. Fit disables fit
 * and reduce, and original size disables original and reduce. Expand enables all three, while
 * reduce enables fit and original and leaves the reduce control as it was.
 */
using System.Windows;
using System.Windows.Controls;
namespace GroupOffice.ImageViewer.Control
{
    public class ControllStatusManager
    {
        /// <summary>
        /// The reduce control is an Image, not a Button; IsEnabled comes from UIElement.
        /// </summary>
        Image ReduceButton;
        Button FitImageButton;
        Button OriginImageButton;

        public ControllStatusManager(Image reduceButton, Button fitImageButton, Button originImageButton)
        {
            ReduceButton = reduceButton;
            FitImageButton = fitImageButton;
            OriginImageButton = originImageButton;
        }

        public void sendChanged(ImageChangeType type)
        {
            // A type outside these four cases changes nothing.
            switch (type)
            {
                case ImageChangeType.OriginImage:
                    OriginImage();
                    break;
                case ImageChangeType.FitImage:
                    FitImage();
                    break;
                case ImageChangeType.Expand:
                    Expand();
                    break;
                case ImageChangeType.Reduce:
                    Reduce();
                    break;
            }
        }

        private void Expand()
        {
            FitImageButton.IsEnabled = true;
            ReduceButton.IsEnabled = true;
            OriginImageButton.IsEnabled = true;
        }

        private void Reduce()
        {
            FitImageButton.IsEnabled = true;
            OriginImageButton.IsEnabled = true;
        }

        private void FitImage()
        {
            FitImageButton.IsEnabled = false;
            ReduceButton.IsEnabled = false;
            OriginImageButton.IsEnabled = true;
        }

        private void OriginImage()
        {
            FitImageButton.IsEnabled = true;
            ReduceButton.IsEnabled = false;
            OriginImageButton.IsEnabled = false;
        }

    }
}
