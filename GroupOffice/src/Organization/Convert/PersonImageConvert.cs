/**
 * GroupOffice.Organization.Convert PersonImageConvert类
 * 加载时获取用户头像图标
 * */
using GroupOffice.Chat.TransObject;
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Properties;
using GroupOffice.Util;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
namespace GroupOffice.Organization.Convert
{
    /// <summary>
    /// value[0] is the avatar location and value[1] is the ImageBrush or Image that gets updated
    /// when an asynchronous download finishes.
    /// </summary>
    class PersonImageConvert : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // 首先检查输入
            if (value == null ||
                value.Count() < 2 ||
                value[0] == null ||
                value[0].ToString().Equals(""))
            {
                // A null array, fewer than two values, or an empty value[0] all give the default
                // avatar.
                return ImageUtil.ResourceToBitmapImage(Resources.avata_s);
            }

            // 检查头像如果是Res形式的图片直接在此处理
            if (!(value[0].ToString().ToLower().Contains("http://") || value[0].ToString().ToLower().Contains("https://")))
            {
                // Equals compares the object in value[0], so only a string that matches one of
                // these exactly, with the same case, gives the group icon.
                if (value[0].Equals("res:groupchat_thumb") || value[0].Equals("Image/groupchat_thumb22.png"))
                {
                    // 返回群组图表
                    return ImageUtil.ResourceToBitmapImage(Resources.groupchat_thumb);
                } else 
                {
                    // DEBUG: 得到头像的实际位置，根据输出判断是否正确
                    Logger.writeInfo("OrganizationConvert/PersonImageConvert Image Path " + value[0].ToString());
                    // The string itself is returned, not a bitmap, so the binding target has to
                    // interpret it as an image source.
                    return value[0].ToString();
                }
            }

            // 获取URL并创建保存文件路径
            String url = value[0].ToString();
            // The local file name is taken from the URL, so two URLs with the same file name share
            // one cached file.
            String downfile = FileUtil.GetApplicationThumnailPath() + "\\" + StringUtil.getFileNameExtractFromUrl(url);
            // subUrl is both the address that is downloaded and the key that prevents duplicate
            // requests.
            String subUrl = StringUtil.getSubExtractFromUrl(url);
            ImageBrush downloadViewer = null;
            System.Windows.Controls.Image ctlViewer = null;
            // The checks compare exact types; any other element type leaves both viewers null, so
            // a download still runs but nothing is updated when it finishes.
            if (value[1].GetType() == typeof(ImageBrush))
                downloadViewer = (ImageBrush)value[1];
            else if (value[1].GetType() == typeof(System.Windows.Controls.Image))
                ctlViewer = (System.Windows.Controls.Image)value[1];

            // 文件存在则返回该文件
            if (FileUtil.isValidationImageFile(downfile))
                return ImageUtil.GetBitmapImageFromLocalPath(downfile, Resources.avata_s);
            
            // The lock makes the check and the registration one step, so two bindings for the same
            // URL cannot both start a download.
            lock (ApplicationCommonData.data.UserImageReqManager)
            {
                // When a request is already pending, nothing is done; only the element captured by
                // the first request is updated, and later elements keep the placeholder.
                if (ApplicationCommonData.data.UserImageReqManager.getDownloadRequest(subUrl) == null)
                {
                    // 创建请求
                    ServerData mWorkData = new ServerData();
                    DownloadFileTO param = null;
                    // 设定回调
                    mWorkData.delegateServerData += delegate(object obj)
                    {
                        param = obj as DownloadFileTO;
                        // The pending entry is removed before the result is checked, so a later
                        // Convert can retry after a failure.
                        ApplicationCommonData.data.UserImageReqManager.removeDownloadRequest(subUrl);
                        if (null != param && param.code.Equals(GroupOffice.Common.GOExCode.SUCCESS))
                        {
                            if (downloadViewer != null)
                            { 
                                // The viewer property is set directly, not through the binding, to
                                // replace the placeholder.
                                downloadViewer.ImageSource = ImageUtil.GetBitmapImageFromLocalPath(downfile, Resources.avata_s);
                            } else if (ctlViewer != null)
                            {
                                ctlViewer.Source = ImageUtil.GetBitmapImageFromLocalPath(downfile, Resources.avata_s);
                            }
                        }
                        else
                        {
                            if (downloadViewer != null)
                            {
                                // When a download fails, the default avatar is set explicitly on
                                // the waiting element.
                                downloadViewer.ImageSource = ImageUtil.ResourceToBitmapImage(Resources.avata_s);
                            }
                            else if (ctlViewer != null)
                            {
                                ctlViewer.Source = ImageUtil.ResourceToBitmapImage(Resources.avata_s);
                            }
                        }
                    };
                    mWorkData.DownloadFile<DownloadFileTO>(subUrl, downfile, new DownloadFileTO());

                    // 下载请求发出后添加到Request中
                    ApplicationCommonData.data.UserImageReqManager.addDownloadRequest(subUrl);

                    // DEBUG: 与服务器通信应记录信息
                    Logger.writeDebug("OrganizationConvert/PersonImageConvert DownloadFile url=" + subUrl);
                }
            }
            // The placeholder is returned while the download is pending; the real image arrives
            // only through the callback above.
            return ImageUtil.ResourceToBitmapImage(Resources.avata_s);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Avatars cannot be converted back to their source values.
            throw new NotSupportedException();
        }
    }
}
