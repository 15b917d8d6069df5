/*
 * Static helpers for the Today view: they filter and order server menus against the fixed Today
 * app names or a locally saved list, pick each menu's display name from the current UI culture,
 * and build the WPF parts of a Today card. A card is loaded from today_frame.xaml by getFrame,
 * then filled by setAppNameAndIcon and setAppCounteBadge. setEmptyView builds a nodata_row.xaml
 * row for a list with no data. Each XAML load reads the file from the application's startup folder
 * and returns a new element tree.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Text;
using System;
using GroupOffice.Util;

namespace GroupOffice.Today
{
    class TodayUtil
    {
        public const string TODAY_CALENDAR = "calendar";
        public const string TODAY_APPROVAL = "approval";
        public const string TODAY_TASK = "task";
        public const string TODAY_MAIL = "mail";
        public const string TODAY_BOARD = "board";
        public const string TODAY_REPORT = "report";
        public const string TODAY_SURVEY = "survey";

        /// <summary>
        /// The Today app names in a fixed order; getOnlyTodayMenu returns its matches in this
        /// order, so reordering the array reorders that output.
        /// </summary>
        public static string[] TODAY_BASE = new string[] { TODAY_CALENDAR, TODAY_APPROVAL, TODAY_TASK, TODAY_MAIL, TODAY_BOARD, TODAY_REPORT, TODAY_SURVEY };

        /// <summary>
        /// Orders the server menus by the locally stored names: for each name, it takes the first
        /// server menu with an equal appName. Names with no server match are dropped, and a name
        /// listed twice yields the same menu twice.
        /// </summary>
        public static List<MobileMenu> convertLocalAppStrToTodayMenu(List<MobileMenu> severDatas, List<string> locals)
        {
            List<MobileMenu> MobileMenus = new List<MobileMenu>();
            
            foreach (string lcoal in locals)
            {
                foreach (MobileMenu server in severDatas)
                {
                    if (lcoal.Equals(server.appName))
                    {
                        MobileMenus.Add(server);
                        break;
                    }
                }
            }
            return MobileMenus;
        }

        /// <summary>
        /// Keeps only the menus whose appName is in TODAY_BASE, ordered by TODAY_BASE rather than
        /// by the input, so at most seven come back; for a repeated appName only the first menu is
        /// kept.
        /// </summary>
        public static List<MobileMenu> getOnlyTodayMenu(List<MobileMenu> mobileMenus)
        {
            List<MobileMenu> MobileMenus = new List<MobileMenu>();
            
            foreach (string today in TODAY_BASE)
            {
                foreach (MobileMenu menu in mobileMenus)
                {
                    if (today.Equals(menu.appName))
                    {
                        MobileMenus.Add(menu);
                        break;
                    }
                }
            }
            return MobileMenus;
        }

        /// <summary>
        /// Maps a Today app name to its bitmap resource and converts it with
        /// ImageUtil.ResourceToBitmapImage; any name not listed keeps the mail icon set before the
        /// checks.
        /// </summary>
        public static System.Windows.Media.ImageSource getAppIcon(string appName)
        {
            System.Drawing.Bitmap image = Properties.Resources.today_icon_mail;
            if (appName.Equals(TODAY_MAIL))
            {
                image = Properties.Resources.today_icon_mail;
            }
            else if (appName.Equals(TODAY_BOARD))
            {
                image = Properties.Resources.today_icon_board;
            }
            else if (appName.Equals(TODAY_CALENDAR))
            {
                image = Properties.Resources.today_icon_calendar;
            }
            else if (appName.Equals(TODAY_APPROVAL))
            {
                image = Properties.Resources.today_icon_approval;
            }
            else if (appName.Equals(TODAY_SURVEY))
            {
                image = Properties.Resources.today_icon_survey;
            }
            else if (appName.Equals(TODAY_TASK))
            {
                image = Properties.Resources.today_icon_work;
            }
            else if (appName.Equals(TODAY_REPORT))
            {
                image = Properties.Resources.today_icon_report;
            }

            return ImageUtil.ResourceToBitmapImage(image);
        }

        /// <summary>
        /// Parses the time with TimeUtil.parserDateTime and compares its calendar date with the
        /// local clock's. A time on today's date prints as HH:mm, and any other date prints as
        /// MM/dd.
        /// </summary>
        public static string getTime(string receiveTime)
        {
            StringBuilder sb = new StringBuilder();
            DateTime receiveIsoTime = TimeUtil.parserDateTime(receiveTime);

            string receiveDate = receiveIsoTime.ToString("yyyyMMdd"); 
            // In this layout, characters 5-6 are the month, 8-9 the day, 11-12 the hour and 14-15
            // the minute, which the Substring calls below cut out; a time of 09:05 today gives
            // "09:05".
            String eventStartTimeIso = receiveIsoTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz");

            DateTime today = DateTime.Now;
            string todayDate = today.ToString("yyyyMMdd");

            if (todayDate.Equals(receiveDate))
            {
                sb.Append(eventStartTimeIso.Substring(11, 2)).Append(":").Append(eventStartTimeIso.Substring(14, 2));
            }
            else
            {
                sb.Append(eventStartTimeIso.Substring(5, 2)).Append("/").Append(eventStartTimeIso.Substring(8, 2));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the stored localViewName of the first menu with this appName, or an empty string
        /// when no menu matches.
        /// </summary>
        public static string getTodayListLocalViewName(List<MobileMenu> orderedTodaySequence, string appName)
        {
            string localViewName=string.Empty;

            for (int i = 0; i < orderedTodaySequence.Count; i++)
            {
                if (orderedTodaySequence[i].appName.Equals(appName))
                {
                    localViewName = orderedTodaySequence[i].localViewName;
                    break;
                }
            }
            return localViewName;
        }

        /// <summary>
        /// Korean and Japanese are matched by two-letter code, and Simplified and Traditional
        /// Chinese by the Windows codes CHS and CHT. Every other culture gets enName. If the chosen
        /// name is empty by StringUtil.isEmpty, koName is used instead, so a French user whose menu
        /// has no enName sees koName.
        /// </summary>
        public static string GetLocalViewName(MobileMenu menu)
        {
            string menuName;

            if (System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName.Equals("ko"))
            {
                menuName = menu.koName;
            }
            else if (System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName.Equals("ja"))
            {
                menuName = menu.jpName;
            }
            else if (System.Globalization.CultureInfo.CurrentCulture.ThreeLetterWindowsLanguageName.Equals("CHS"))
            {
                menuName = menu.zhcnName;
            }
            else if (System.Globalization.CultureInfo.CurrentCulture.ThreeLetterWindowsLanguageName.Equals("CHT"))
            {
                menuName = menu.zhtwName;
            }
            else
            {
                menuName = menu.enName;
            }

            if (StringUtil.isEmpty(menuName))
            {
                menuName = menu.koName;
            }
            return menuName;
        }

        /// <summary>
        /// A missing file throws from the FileStream constructor, and a root element that is not a
        /// StackPanel makes the cast give null.
        /// </summary>
        public static StackPanel getFrame()
        {
            string appUI = System.Windows.Forms.Application.StartupPath + "/Today/UIContent/today_frame.xaml";
            FileStream todayFile = new FileStream(appUI, FileMode.Open, FileAccess.Read);
            StackPanel frame = XamlReader.Load(todayFile) as StackPanel;
            todayFile.Close();

            return frame;
        }

        public static Grid setEmptyView(string text)
        {
            string appUI = System.Windows.Forms.Application.StartupPath + "/Today/UIContent/nodata_row.xaml";
            FileStream todayFile = new FileStream(appUI, FileMode.Open, FileAccess.Read);
            Grid frame = XamlReader.Load(todayFile) as Grid;
            todayFile.Close();

            TextBlock todayText = (TextBlock)frame.FindName("nodata_txt");
            todayText.Text = text;
            return frame;
        }

        /// <summary>
        /// Puts the display name into _appName and the icon for iconName into _appIcon. Both
        /// elements get iconName as their Tag and the same TodayPage click handler, so a click on
        /// either reaches one handler with the same Tag. Each call adds another subscription, so
        /// filling one frame twice runs the handler twice per click.
        /// </summary>
        public static void setAppNameAndIcon(StackPanel frame, string localViewName, string iconName, TodayPage todayPage)
        {
            TextBlock _appName = (TextBlock)frame.FindName("_appName");
            _appName.Text = localViewName;

            Image _appIcon = (Image)frame.FindName("_appIcon");
            _appIcon.Source = getAppIcon(iconName);

            //해당 today object에 대해 make message response등에 사용하기 위함.
            _appIcon.Tag = iconName;
            _appIcon.MouseLeftButtonUp += todayPage.TodayImage_MouseLeftButtonUp;
            _appIcon.Cursor = System.Windows.Input.Cursors.Hand;
            
            //해당 today object에 대해 make message response등에 사용하기 위함.
            _appName.Tag = iconName;
            _appName.MouseLeftButtonUp += todayPage.TodayImage_MouseLeftButtonUp;
            _appName.Cursor = System.Windows.Input.Cursors.Hand;
        }

        /// <summary>
        /// Counts 1 to 98 show as they are, and 99 or more show "99", so 150 shows "99". A count of
        /// 0 or below collapses the badge container.
        /// </summary>
        public static void setAppCounteBadge(StackPanel frame, int count)
        {
            Grid _appCountBadgeContainer = (Grid)frame.FindName("_appCountBadgeContainer");
            TextBlock _appCountBadge = (TextBlock)frame.FindName("_appCountBadge");
            if (count > 0 && count < 99)
            {
                _appCountBadgeContainer.Visibility = System.Windows.Visibility.Visible;
                _appCountBadge.Text = count + "";
            }
            else if (count >= 99)
            {
                _appCountBadgeContainer.Visibility = System.Windows.Visibility.Visible;
                _appCountBadge.Text = "99";
            }
            else
            {
                _appCountBadgeContainer.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Stores GetLocalViewName's result on each menu in place; getTodayListLocalViewName reads
        /// it back from there.
        /// </summary>
        public static void setLocalViewName(List<MobileMenu> MobileMenus)
        {
            foreach (var item in MobileMenus)
            {
                item.localViewName = GetLocalViewName(item);
            }
        }
    }

}
