using GroupOffice.Common;
using GroupOffice.Properties;
using System.Windows;

namespace GroupOffice.Main
{
    /// <summary>
    /// MainPage页面 DataContext
    /// </summary>
    public class MainPageDataContext : DataContextBase
    {
        /// <summary>
        /// 用户头像
        /// </summary>
        private string userImage;

        /// <summary>
        /// 用户头像
        /// </summary>
        public string UserImage
        {
            get { return this.userImage; }
            // The name passed to OnPropertyChanged must match the property name exactly, or bound
            // controls never refresh. The event fires on every assignment, even when the value is
            // unchanged.
            set { this.userImage = value; this.OnPropertyChanged("UserImage"); }
        }

        /// <summary>
        /// 用户姓名 (职位)
        /// </summary>
        private string userNamePosition;

        /// <summary>
        /// 用户姓名 (职位)
        /// </summary>
        public string UserNamePosition
        {
            get { return this.userNamePosition; }
            set { this.userNamePosition = value; this.OnPropertyChanged("UserNamePosition"); }
        }

        /// <summary>
        /// 部门
        /// </summary>
        private string department;

        /// <summary>
        /// 部门
        /// </summary>
        public string Department
        {
            get { return this.department; }
            set { this.department = value; this.OnPropertyChanged("Department"); }
        }

        /// <summary>
        /// 组织架构标签 背景颜色
        /// </summary>
        private string orgTabColor;

        /// <summary>
        /// 组织架构标签 背景颜色
        /// </summary>
        public string OrgTabColor
        {
            get { return this.orgTabColor; }
            // The colour is held as a string, so any value the binding can convert is accepted
            // here; nothing is checked at assignment.
            set { this.orgTabColor = value; this.OnPropertyChanged("OrgTabColor"); }
        }

        /// <summary>
        /// 收藏夹标签 背景颜色
        /// </summary>
        private string favTabColor;

        /// <summary>
        /// 收藏夹标签 背景颜色
        /// </summary>
        public string FavTabColor
        {
            get { return this.favTabColor; }
            set { this.favTabColor = value; this.OnPropertyChanged("FavTabColor"); }
        }

        /// <summary>
        /// 会话标签 背景颜色
        /// </summary>
        private string chatTabColor;

        /// <summary>
        /// 会话标签 背景颜色
        /// </summary>
        public string ChatTabColor
        {
            get { return this.chatTabColor; }
            set { this.chatTabColor = value; this.OnPropertyChanged("ChatTabColor"); }
        }

        /// <summary>
        /// 链接菜单按钮
        /// </summary>
        private string legacyLinkMenuButton = "Image/btn_close_legacy.png";

        /// <summary>
        /// 链接菜单按钮
        /// </summary>
        public string LegacyLinkMenuButton
        {
            // Starts as a relative image path; the view picks up a new path only through this
            // setter's change notification.
            get { return this.legacyLinkMenuButton; }
            set { this.legacyLinkMenuButton = value; this.OnPropertyChanged("LegacyLinkMenuButton"); }
        }

        /// <summary>
        /// 链接菜单按钮
        /// </summary>
        private string legacyLinkMenuButtonTooltip = Resources.LAB_LINKMENU_OPEN;

        /// <summary>
        /// 链接菜单按钮
        /// </summary>
        public string LegacyLinkMenuButtonTooltip
        {
            // The initial text is read from Resources when the instance is created, so it follows
            // the UI culture in effect at that moment.
            get { return this.legacyLinkMenuButtonTooltip; }
            set { this.legacyLinkMenuButtonTooltip = value; this.OnPropertyChanged("LegacyLinkMenuButtonTooltip"); }
        }
    }
}
