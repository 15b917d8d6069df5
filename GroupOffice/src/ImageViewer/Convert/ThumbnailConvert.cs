/*
 * Picks the image source for a thumbnail from two bound values: a path or URL, and the Image
 * control that shows it. An empty or missing path gives the default avatar. A local path or
 * resource key is returned at once. An http or https URL is served from the local thumbnail cache
 * when a valid file is already there. Otherwise it starts a background download and returns the
 * avatar. When the download ends, the callback writes the finished image straight into the Image
 * control. UserImageReqManager is shared by every conversion, and it is locked so that each URL
 * has at most one pending request.
 */
using GroupOffice.Chat.TransObject;
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Properties;
using GroupOffice.Util;

using System;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Data;

namespace GroupOffice.ImageViewer.Convert
{
    /**
     * Multi Bind Converter
     * 사진 경로 + Image Control Object
     **/
    class ThumbnailConvert : IMultiValueConverter
    {
        /// <summary>
        /// value[0] is the path or URL, and value[1] must be the Image control that receives the
        /// late-arriving downloaded picture.
        /// </summary>
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both values are required, so bindings that supply fewer than two, or a null or empty
            // path, fall back to the default avatar.
            if (value == null || value.Count() < 2 || value[0] == null || value[0].ToString().Equals(""))
            {
                return ImageUtil.ResourceToBitmapImage(Resources.avata_s);
            }
            else
            {
                //image imageUrl 형식의 URL 
                if (value[0].ToString().ToLower().Contains("http://") || value[0].ToString().ToLower().Contains("https://"))
                {
                    // The cache file name comes from the URL, so every conversion of the same URL
                    // looks for the same local file.
                    string downfile = FileUtil.GetApplicationThumnailPath() + "\\" + StringUtil.getFileNameExtractFromUrl(value[0].ToString());
                    string originUrl = value[0].ToString();
                    // This derived string is used both as the download address and as the key in
                    // the pending-request manager.
                    string url = StringUtil.getSubExtractFromUrl(originUrl);
                    // A direct cast, so a second bound value that is not an Image throws
                    // InvalidCastException.
                    System.Windows.Controls.Image ib = (System.Windows.Controls.Image)value[1];

                    //local path 확인 
                    if (FileUtil.isValidationImageFile(downfile))
                    {
                        // A cache hit never touches the download manager.
                        return ImageUtil.GetBitmapImageFromLocalPath(downfile, Resources.avata_s);
                    }

                    //Background Download  *.중복 다운로드 될 수 있으므로 관리를 필요로한다.
                    bool lockTaken = false;
                    // Keeping the locked instance lets the finally block release that exact
                    // object, even if the shared manager property is replaced meanwhile.
                    UserImageDownloadManager lockedManager = null;
                    try
                    {
                        // The lock spans the check, the download start and the registration. Two
                        // conversions of the same URL therefore cannot both see "no request" and
                        // both download.
                        Monitor.Enter(lockedManager = ApplicationCommonData.data.UserImageReqManager, ref lockTaken);

                        if (ApplicationCommonData.data.UserImageReqManager.getDownloadRequest(url) == null)
                        {
                            ServerData serverData = new ServerData();
                            DownloadFileTO dfto = null;
                            // Runs when the download finishes. It removes the pending entry first,
                            // so a later conversion can request the URL again after a failure.
                            serverData.delegateServerData += delegate (object obj)
                            {
                                dfto = obj as DownloadFileTO;
                                ApplicationCommonData.data.UserImageReqManager.removeDownloadRequest(url);

                                if (dfto != null && dfto.code.Equals(GOExCode.SUCCESS))
                                {
                                    // Only a SUCCESS code loads the downloaded file into the
                                    // control. Any other code, or a result that is not a
                                    // DownloadFileTO, shows the avatar instead.
                                    ib.Source = ImageUtil.GetBitmapImageFromLocalPath(downfile, Resources.avata_s);
                                }
                                else
                                {
                                    ib.Source = ImageUtil.ResourceToBitmapImage(Resources.avata_s);
                                }
                            };

                            serverData.DownloadFile(url, downfile, new DownloadFileTO());
                            // The request is registered after DownloadFile is called but still
                            // inside the lock, so other callers see it before they can take the
                            // lock.
                            ApplicationCommonData.data.UserImageReqManager.addDownloadRequest(url);
                            Logger.writeDebug("ImageViewer.Convert/ThumbnailConvert DownloadFile url=" + url);
                        }

                    }
                    finally
                    {
                        if (lockTaken) Monitor.Exit(lockedManager);
                    }

                }
                else
                {
                    // Equals on the object matches only when value[0] is exactly this string,
                    // which selects the built-in group chat thumbnail.
                    if (value[0].Equals("res:groupchat_thumb"))
                    {
                        return ImageUtil.ResourceToBitmapImage(Resources.groupchat_thumb);
                    }

                    // Any other non-URL value is returned unchanged as its string form.
                    return value[0].ToString();
                }
            }

            // Reached only for a URL with no cached file: the avatar shows until the download
            // callback replaces the control's Source.
            return ImageUtil.ResourceToBitmapImage(Resources.avata_s);
        }

        /// <summary>
        /// Conversion works in one direction only, so any attempt to write back throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
