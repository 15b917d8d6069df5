/*
 * Supplies a WPF multi-value binding with the image for a link menu entry, taking an image address
 * and an ImageBrush. A missing or empty address yields the default icon, and a value without an
 * http or https scheme is passed through unchanged. For web addresses, an already saved and valid
 * thumbnail file is loaded; otherwise a download starts and the default icon is returned at once.
 * When the download finishes, its callback sets the brush's image source.
 */
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Properties;
using GroupOffice.Chat.TransObject;
using GroupOffice.Util;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Data;

namespace GroupOffice.Main.Convert
{
    class LinkMenuImageConvert : IMultiValueConverter
    {

        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // At least two values are required: value[0] is the address and value[1] is the brush.
            if (value == null || value.Count() < 2 || value[0] == null || value[0].ToString().Equals(""))
                return ImageUtil.ResourceToBitmapImage(Resources.icon_rink);

            if (value[0].ToString().ToLower().Contains("http://") == false && value[0].ToString().ToLower().Contains("https://") == false)
                return value[0].ToString();

            String downfile = FileUtil.GetApplicationThumnailPath()+"\\" + StringUtil.getFileNameExtractFromUrl(value[0].ToString());
            String imageUrl = value[0].ToString();
            String reqURL = StringUtil.getSubExtractFromUrl(imageUrl);
            // The brush is passed in so the download callback can replace its placeholder image
            // later.
            ImageBrush ib = (ImageBrush)value[1];

            if (FileUtil.isValidationImageFile(downfile) == true)
                return ImageUtil.GetBitmapImageFromLocalPath(downfile, Resources.icon_rink);

            // Locking the shared request manager means that when the same address is converted
            // again while a download is pending, no second download starts.
            lock (ApplicationCommonData.data.UserImageReqManager)
            {
                if (ApplicationCommonData.data.UserImageReqManager.getDownloadRequest(reqURL) == null)
                {
                    ServerData serverData = new ServerData();

                    DownloadFileTO dfto = null;
                    serverData.delegateServerData += new ServerData.DelegateServer((Object obj) =>
                    {
                        dfto = obj as DownloadFileTO;
                        // Removing the request before the brush is updated lets a later conversion
                        // retry a failed download.
                        ApplicationCommonData.data.UserImageReqManager.removeDownloadRequest(reqURL);
                        if (dfto != null && dfto.code.Equals(GOExCode.SUCCESS) == true)
                            ib.ImageSource = ImageUtil.GetBitmapImageFromLocalPath(downfile, Resources.icon_rink);
                        else
                            ib.ImageSource = ImageUtil.ResourceToBitmapImage(Resources.icon_rink);

                    });
                    serverData.DownloadFile<DownloadFileTO>(reqURL, downfile, new DownloadFileTO());
                    ApplicationCommonData.data.UserImageReqManager.addDownloadRequest(reqURL);

                    GroupOffice.Util.Logger.writeDebug("MainPageConvert/LinkMenuImageConvert DownloadFile url=" + reqURL);
                }
            }

            return ImageUtil.ResourceToBitmapImage(Resources.icon_rink);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
