/**
 * GroupOffice.Organization.Convert PCConnectConvert类
 * 通过在线状态参数返回电脑端连接的状态图标
 * */
using GroupOffice.Common;
using GroupOffice.Properties;
using GroupOffice.Service.TransObject;
using GroupOffice.Util;
using System;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace GroupOffice.Organization.Convert
{
    /// <summary>
    /// It maps a boxed XmppPresenceType to one of three PC icons, cached in the shared icon map
    /// under the keys icon_state_pc_off, icon_state_pc_busy and icon_state_pc_on.
    /// </summary>
    class PCConnectConvert : IValueConverter
    {
        /**
         * 电脑头像状态返回方法
         * param value 原始数据
         * return 类型：BitmapSource； pc头像状态对象
         * */
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // 如果自始至终未对返回值赋值此处防止为null的情况
            BitmapSource pcConnect = null;
            // The (XmppPresenceType)value casts unbox, so a value that is not that enum, such as
            // the string "Online", throws InvalidCastException; the catch below then falls back to
            // the offline icon.
            try {
                // Pc头像显示规则：
                // 当Pc连接状态为Offline时显示离线状态
                // 当Pc连接状态为Away时显示忙碌状态
                // 否则显示在线状态
                if (value != null && XmppPresenceType.Offline == (XmppPresenceType)value)
                {
                    // The cache is checked first so each icon's BitmapSource is built only once.
                    pcConnect = ApplicationCommonData.data.ConnectIconMap.getConnectBitmap("icon_state_pc_off");
                    if (pcConnect == null)
                    {
                        // This builds a WPF BitmapSource from the GDI bitmap's handle;
                        // Int32Rect.Empty copies the whole image.
                        pcConnect = Imaging.CreateBitmapSourceFromHBitmap(Resources.icon_state_pc_off.GetHbitmap(), IntPtr.Zero,
                            System.Windows.Int32Rect.Empty,
                            BitmapSizeOptions.FromEmptyOptions());
                        ApplicationCommonData.data.ConnectIconMap.setConnectBitmap("icon_state_pc_off", pcConnect);
                    }
                }
                else if (value != null && XmppPresenceType.Away == (XmppPresenceType)value)
                {
                    // An Away presence is shown with the busy icon.
                    pcConnect = ApplicationCommonData.data.ConnectIconMap.getConnectBitmap("icon_state_pc_busy");
                    if (pcConnect == null)
                    {
                        pcConnect = Imaging.CreateBitmapSourceFromHBitmap(Resources.icon_state_pc_busy.GetHbitmap(), IntPtr.Zero,
                            System.Windows.Int32Rect.Empty,
                            BitmapSizeOptions.FromEmptyOptions());
                        ApplicationCommonData.data.ConnectIconMap.setConnectBitmap("icon_state_pc_busy", pcConnect);
                    }
                }
                else
                {
                    // This branch covers Online, a null value and every other presence value, so
                    // each of them shows the online icon.
                    pcConnect = ApplicationCommonData.data.ConnectIconMap.getConnectBitmap("icon_state_pc_on");
                    if (pcConnect == null)
                    {
                        pcConnect = Imaging.CreateBitmapSourceFromHBitmap(Resources.icon_state_pc_on.GetHbitmap(), IntPtr.Zero,
                            System.Windows.Int32Rect.Empty,
                            BitmapSizeOptions.FromEmptyOptions());
                        ApplicationCommonData.data.ConnectIconMap.setConnectBitmap("icon_state_pc_on", pcConnect);
                    }
                }
            } catch (Exception e) {
                // Only the message is logged, and an icon is still returned whenever the fallback
                // below succeeds.
                Logger.writeError("PCConnectConvert Exception " + e.Message);
                // If the exception came after pcConnect was assigned, for example inside
                // setConnectBitmap, the icon already built is kept instead of being replaced by
                // the offline one.
                if (pcConnect == null)
                {
                    // For example, a string value fails the cast before any assignment, so this
                    // offline icon is what the binding gets.
                    pcConnect = ApplicationCommonData.data.ConnectIconMap.getConnectBitmap("icon_state_pc_off");
                    if (pcConnect == null)
                    {
                        pcConnect = Imaging.CreateBitmapSourceFromHBitmap(Resources.icon_state_pc_off.GetHbitmap(), IntPtr.Zero,
                        System.Windows.Int32Rect.Empty,
                        BitmapSizeOptions.FromEmptyOptions());
                        ApplicationCommonData.data.ConnectIconMap.setConnectBitmap("icon_state_pc_off", pcConnect);
                    }
                }
            }
            return pcConnect;
        }

        /// <summary>
        /// The input is returned unchanged, because there is no mapping from an image back to a
        /// presence value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
