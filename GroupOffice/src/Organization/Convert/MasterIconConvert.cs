/**
 * GroupOffice.Organization.Convert MasterIconConvert类
 * 向组织架构树中添加成员时，先获取对应的图标的值
 * */
using GroupOffice.Common;
using GroupOffice.Organization.Model;
using GroupOffice.Properties;
using GroupOffice.Util;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace GroupOffice.Organization.Convert
{
    /// <summary>
    /// Picks a member's icon in the organization tree. value[0] is the department id string, a
    /// SearchOrgaPersonViewModel, or null; value[1] is the UserInfoModel. The result is the
    /// manager, sub-manager or plain member icon.
    /// </summary>
    class MasterIconConvert : IMultiValueConverter
    {

        /**
         * 获取组织中的成员的图标
         * 返回 类型：BitmapSource； 组织中的成员的图标
         * */
        private BitmapSource getMemberIcon()
        {
            // The icon is cached under its resource name, so it is built once and later rows reuse
            // the same BitmapSource.
            BitmapSource member = ApplicationCommonData.data.ConnectIconMap.getConnectBitmap("icon_member");
            if (member == null)
            {
                member = Imaging.CreateBitmapSourceFromHBitmap(Resources.icon_member.GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                ApplicationCommonData.data.ConnectIconMap.setConnectBitmap("icon_member", member);
            }
            return member;
        }

        /**
         * 获取组织中的管理员的图标
         * 返回 类型：BitmapSource； 组织中的管理员的图标
         * */
        private BitmapSource getManagerIcon()
        {
            BitmapSource manager = ApplicationCommonData.data.ConnectIconMap.getConnectBitmap("user_manager");
            if (manager == null)
            {
                manager = Imaging.CreateBitmapSourceFromHBitmap(Resources.user_manager.GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                ApplicationCommonData.data.ConnectIconMap.setConnectBitmap("user_manager", manager);
            }
            return manager;
        }

        /**
         * 获取组织中的副主任的图标
         * 返回 类型：BitmapSource； 组织中的副主任的图标
         * */
        private BitmapSource getSubManagerIcon()
        {
            BitmapSource submanager = ApplicationCommonData.data.ConnectIconMap.getConnectBitmap("user_submanager");
            if (submanager == null)
            {
                submanager = Imaging.CreateBitmapSourceFromHBitmap(Resources.user_submanager.GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                ApplicationCommonData.data.ConnectIconMap.setConnectBitmap("user_submanager", submanager);
            }
            return submanager;
        }

        /**
         * 组织架构图标数据转换方法
         * param    param  
         * param    userInfo
         * return 类型：BitmapSource ； 返回BitmapSource图标对象
         * */
        private BitmapSource convertOrgModel(object param, UserInfoModel userInfo)
        {
            // 考虑自己可能是搜索的结果
            if (param == null)
                return getMemberIcon();

            int memberType = 2;
            String depId = param as String;
            bool bManager = false;
            bool bSubManager = false;

            // 用所属部门判断是否属于这个部门
            foreach (UserInfoDeptsModel itor in userInfo.Depts)
            {
                // A search result matches every department entry, so a manager role in any
                // department gives the manager icon.
                if (itor.DepartmentId.Equals(depId) || param.GetType() == typeof(SearchOrgaPersonViewModel))
                {
                    // 成员类型
                    memberType = int.Parse(itor.MemberType);
                    // MemberType "0" means manager and "1" means sub-manager; any other number
                    // leaves the member icon. A non-numeric MemberType makes int.Parse throw, and
                    // Convert falls back to the member icon.
                    if (memberType == 0)
                    {
                        // 管理员
                        bManager = true;
                    }
                    else if (1 == memberType)
                    {
                        // 副管理员
                        bSubManager = true;
                    }
                }
            }

            // Manager is checked before sub-manager, so holding both roles across the matched
            // entries shows the manager icon.
            if (bManager == true)
                return getManagerIcon();

            if (bSubManager == true)
                return getSubManagerIcon();

            // 由于图标设置为null已显示异常图标在最后返回时添加保护，这里采用默认是用户的方式
            return getMemberIcon();
        }

        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            BitmapSource imgIcon = null;
            try {
                // Fewer than two values, a value[1] that is not a UserInfoModel, or a null Depts
                // all throw here and end in the catch below.
                imgIcon = convertOrgModel(value[0], (UserInfoModel)value[1]);
            } catch (Exception e) {
                Logger.writeWarn("MasterIconConvert Warning value.Length="+value.Length + ". value="+ value + ", "+e.Message);
                // The binding always gets an icon; failures show the member icon.
                imgIcon = getMemberIcon();
            }
            return imgIcon;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
