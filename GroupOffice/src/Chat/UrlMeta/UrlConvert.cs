/*
 * Fills a url preview Grid by looking up its named elements with FindName. setDefaultUrlPreview
 * shows the raw url found in the message and opens it on click. The left and right convert methods
 * pass the speech item's ogMetaData to setOGMeta, which sets the text fields and loads the image.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using GroupOffice.Chat.Model;
using GroupOffice.Util;

namespace GroupOffice.Chat.UrlMeta
{
    /// <summary>
    /// Chat/UIContent/url_contents.xaml (_title, _description, _image, _url) 에 미리보기를 채운다.
    /// </summary>
    public class UrlConvert
    {
        public static void setDefaultUrlPreview(Grid g, string message)
        {
            string url = StringUtil.getUrlText(message);
            ((TextBlock)g.FindName("_title")).Text = url;
            ((TextBlock)g.FindName("_url")).Text = url;
            g.MouseLeftButtonUp += delegate { System.Diagnostics.Process.Start(url.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? url : "http://" + url); };
        }

        public static void convertLeftUrlView(LeftTextSpeech ls, Grid g)
        {
            setOGMeta(ls.ogMetaData, g);
        }

        public static void convertRightUrlView(RightTextSpeech rs, Grid g)
        {
            setOGMeta(rs.ogMetaData, g);
        }

        private static void setOGMeta(OGMeta og, Grid g)
        {
            if (og == null)
            {
                return;
            }
            ((TextBlock)g.FindName("_title")).Text = og.title;
            ((TextBlock)g.FindName("_description")).Text = og.description;
            if (!StringUtil.isEmpty(og.image))
            {
                try
                {
                    Uri image = new Uri(og.image);
                    // Only http and https image addresses are loaded. A relative or malformed
                    // og:image throws UriFormatException, which is logged, and the image stays
                    // unset.
                    if (image.Scheme == Uri.UriSchemeHttp || image.Scheme == Uri.UriSchemeHttps)
                    {
                        ((Image)g.FindName("_image")).Source = new BitmapImage(image);
                    }
                }
                catch (UriFormatException e)
                {
                    Logger.writeError("UrlConvert/setOGMeta image=", og.image, ", ", e.Message);
                }
            }
        }
    }
}
