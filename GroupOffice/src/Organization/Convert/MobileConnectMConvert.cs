/**
 * GroupOffice.Organization.Convert MobileConnectMConvert类
 * 通过人员模型返回手机端连接的状态图标
 * */
using GroupOffice.Common;
using GroupOffice.Organization.Model;
using GroupOffice.Properties;
using GroupOffice.Service.TransObject;
using GroupOffice.Util;
using System;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Data;

namespace GroupOffice.Organization.Convert
{
    /// <summary>
    /// Only value[1] is read (value[0] is ignored), and the icon it returns comes from the shared
    /// icon cache, keyed by resource name.
    /// </summary>
    class MobileConnectMConvert : IMultiValueConverter
    {

        /**
         * 手机头像状态返回方法
         * param value 原始数据
         * return 类型：BitmapSource； 手机头像状态对象
         * */
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This stays null, so the binding shows no icon, when value[1] is not a UserInfoModel
            // or when neither branch matches; for example, MobileConnectFlag is Away and ApnsFlag
            // is false.
            BitmapSource mobileConnect = null;
            // A value array with fewer than two elements throws on value[1]; that is caught below,
            // so null is returned.
            try {
                // 只针对人员模型对象有效（式样中存在其他情况，比如GROUP）
                if (value[1] != null && value[1].GetType() == typeof(UserInfoModel))
                {
                    // The check above compares exact types, so an instance of a subclass of
                    // UserInfoModel is skipped and gives null.
                    UserInfoModel userInfo = (UserInfoModel)value[1];

                        // Apns开启或者在线则显示移动端在线
                        if (userInfo.MobileConnectFlag == XmppPresenceType.Online || userInfo.ApnsFlag)
                        {
                            // Looking in the cache first means the resource is converted once, and
                            // later rows reuse the same BitmapSource.
                            mobileConnect = ApplicationCommonData.data.ConnectIconMap.getConnectBitmap("icon_state_mobile_on");
                            if (mobileConnect == null)
                            {
                                // 修改转换的方式可以释放图片占用的资源
                                System.Drawing.Bitmap bitmap = Resources.icon_state_mobile_on;
                            // The GDI bitmap must still be alive while it is converted, so Dispose
                            // has to stay after this call.
                            mobileConnect = ImageUtil.ResourceToBitmapImage(bitmap);
                                bitmap.Dispose();
                            // The key must match the lookup string above exactly, or every call
                            // converts the resource again.
                            ApplicationCommonData.data.ConnectIconMap.setConnectBitmap("icon_state_mobile_on", mobileConnect);
                        }
                        }
                        else if (userInfo.MobileConnectFlag == XmppPresenceType.Offline && !userInfo.ApnsFlag)
                        {
                            // ApnsFlag true was already taken by the first branch, so this branch
                            // is only reached for Offline with ApnsFlag false.
                            mobileConnect = ApplicationCommonData.data.ConnectIconMap.getConnectBitmap("icon_state_mobile_off");
                            if (mobileConnect == null)
                            {
                                // 修改转换的方式可以释放图片占用的资源
                                System.Drawing.Bitmap bitmap = Resources.icon_state_mobile_off;
                            mobileConnect = ImageUtil.ResourceToBitmapImage(bitmap);
                                bitmap.Dispose();
                            ApplicationCommonData.data.ConnectIconMap.setConnectBitmap("icon_state_mobile_off", mobileConnect);
                        }
                    }
                }
            } catch (Exception e) {
                // Only the message is logged, and the value assigned so far (normally null) is
                // still returned.
                Logger.writeError("MobileConnectMConvert Exception " + e.Message);
            }
            return mobileConnect;
        }

        /// <summary>
        /// The converter is one-way, so a two-way binding fails here.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
