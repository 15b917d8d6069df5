/*
 * Converts GDI+ bitmaps and icons into WPF image sources. It also loads images from disk, falling
 * back to a supplied bitmap when loading fails.
 */
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Interop;
using System.IO;
using System.Windows.Media.Animation;
using System.Drawing;
using System.Drawing.Imaging;

namespace GroupOffice.Util
{
    public class ImageUtil
    {
        public static BitmapImage ResourceToBitmapImage(Bitmap b)
        {
            MemoryStream ms = new MemoryStream();
            b.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            // Save leaves the stream at its end; rewinding lets BitmapImage decode from the first
            // byte.
            ms.Position = 0;

            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.StreamSource = ms;
            bi.EndInit();

            return bi;
        }

        public static BitmapFrame IconToBitmapFram(Icon ico, int offset)
        {
            MemoryStream ms = new MemoryStream();
            ico.Save(ms);
            // Decoding starts at the given byte offset in the saved icon stream; the one-argument
            // overload passes 0, the whole stream.
            ms.Seek(offset, SeekOrigin.Begin);

            return BitmapFrame.Create(ms);
        }

        public static BitmapFrame IconToBitmapFram(Icon ico)
        {
            return IconToBitmapFram(ico, 0);
        }

        // the image file read whole (so the file stays free), else the given default image
        public static System.Windows.Media.ImageSource GetBitmapImageFromLocalPath(string path, Bitmap defaultImage)
        {
            try
            {
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.UriSource = new System.Uri(path);
                bi.EndInit();
                // Frozen so it is read-only and can be handed to other threads.
                bi.Freeze();
                return bi;
            }
            catch (System.Exception ex)
            {
                Logger.writeError("ImageUtil/GetBitmapImageFromLocalPath path=" + path + " Exception " + ex.Message);
                // Any failure, such as a missing file, an unreadable image or a relative path the
                // Uri constructor rejects, ends here with the default bitmap converted through
                // PNG.
                return ResourceToBitmapImage(defaultImage);
            }
        }
    }
}
