/*
 * WPF multi-value converter that builds the calendar section of the Today page from value[0], cast
 * to TodayCalendarTO, and value[1], the TodayPage. Each event becomes a card parsed from
 * today_mail.xaml and filled by setCalendarView. The card's badge text shows a time range that
 * depends on whether the start and end times pass TimeUtil.isTodayCalendar. With no events the
 * empty view is used, but its badge is switched on to show the current month and day from
 * getToday. Exceptions are logged and null is returned.
 */
using GroupOffice.Today.TransObject;
using GroupOffice.Util;
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Web;

namespace GroupOffice.Today.Convert {
    class TodayCalenderConvert : IMultiValueConverter {

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            try {
                TodayCalendarTO to = value[0] as TodayCalendarTO;
                StackPanel rootContainer = TodayUtil.getFrame();

                TodayUtil.setAppNameAndIcon(rootContainer, to.localViewName, "calendar", value[1] as TodayPage);

                StackPanel _contents = (StackPanel)rootContainer.FindName("_contents");
                if ((to.data != null) && (to.data.Count > 0)) {
                    for (int i = 0; i < to.data.Count; i++) {
                        bool isLast = ((i == to.data.Count - 1) ? true : false);
                        TodayCalenderEntity entity = to.data[i];
                        FileStream fileStream;
                        string path = System.Windows.Forms.Application.StartupPath + "/Today/UIContent/today_mail.xaml";
                        fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                        Grid calCardView = XamlReader.Load(fileStream) as Grid;
                        fileStream.Close();

                        setCalendarView(calCardView, entity, isLast, value[1] as TodayPage);
                        _contents.Children.Add(calCardView);
                    }
                }
                else {
                    // The empty view's badge elements are turned on here and filled with the
                    // current date in MM.dd form.
                    Grid emptyView = TodayUtil.setEmptyView(GroupOffice.Properties.Resources.NO_CALENDAR_DATA);
                    Image nodata_img1 = (Image)emptyView.FindName("nodata_img1");
                    nodata_img1.Visibility = Visibility.Visible;

                    Image nodata_img1_1 = (Image)emptyView.FindName("nodata_img1_1");
                    nodata_img1_1.Visibility = Visibility.Visible;

                    TextBlock nodata_txt1 = (TextBlock)emptyView.FindName("nodata_txt1");
                    nodata_txt1.Visibility = Visibility.Visible;
                    nodata_txt1.Text = getToday();
                    _contents.Children.Add(emptyView);
                }
                return rootContainer;
            }
            catch (Exception e) {
                Logger.writeError("TodayCalenderConvert Exception " + e.Message);
            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private void setCalendarView(Grid g, TodayCalenderEntity entity, bool isLast, TodayPage todayPage)
        {
            TextBlock content_creater = (TextBlock)g.FindName("content_creater");
            TextBlock content_title = (TextBlock)g.FindName("content_title");
            TextBlock content_date = (TextBlock)g.FindName("content_date");
            TextBlock today_board = (TextBlock)g.FindName("today_board");
            Image nodata_img1 = (Image)g.FindName("nodata_img1");
            TextBlock nodata_txt1 = (TextBlock)g.FindName("nodata_txt1");
            Image nodata_img1_1 = (Image)g.FindName("nodata_img1_1");
            nodata_img1.Visibility = Visibility.Visible;
            nodata_txt1.Visibility = Visibility.Visible;
            nodata_img1_1.Visibility = Visibility.Visible;

            bool isStartTime = TimeUtil.isTodayCalendar(entity.startTime);
            bool isEndTime = TimeUtil.isTodayCalendar(entity.endTime);

            // Four cases. If neither time passes isTodayCalendar, both sides read LABEL_ING. If
            // only the end does, the text is LABEL_ING then the end time. If only the start does,
            // it is the start time then LABEL_ING. If both do, it is either LABEL_ALLDAY or start
            // ~ end.
            if (!isStartTime && !isEndTime)
            {
                nodata_txt1.Text = GroupOffice.Properties.Resources.LABEL_ING + " ~ " + 
                    GroupOffice.Properties.Resources.LABEL_ING;
            }
            else if(!isStartTime && isEndTime)
            {
                nodata_txt1.Text = GroupOffice.Properties.Resources.LABEL_ING + " ~ " + TodayUtil.getTime(entity.endTime);
            }
            else if(isStartTime && !isEndTime)
            {
                nodata_txt1.Text = TodayUtil.getTime(entity.startTime) + " ~ " +
                    GroupOffice.Properties.Resources.LABEL_ING;
            }
            else
            {
                // Only reached when both times pass, so this test always holds.
                if (isStartTime && isEndTime)
                {
                    // Case-sensitive match on "allday"; a null timeType throws, and Convert then
                    // returns null for the whole section.
                    if (entity.timeType.Equals("allday"))
                    {
                        nodata_txt1.Text = GroupOffice.Properties.Resources.LABEL_ALLDAY;
                    }
                    else
                    {
                        nodata_txt1.Text = TodayUtil.getTime(entity.startTime) + " ~ " + TodayUtil.getTime(entity.endTime);
                    }
                }
            }

            if (isLast)
            {
                Separator card_divider = (Separator)g.FindName("card_divider");
                card_divider.Visibility = Visibility.Collapsed;
            }

            // Hidden, not Collapsed, so these elements still take their layout space in the card.
            content_creater.Visibility = Visibility.Hidden;
            content_date.Visibility = Visibility.Hidden;
            content_title.Text = HttpUtility.HtmlDecode(entity.summary);
            g.Tag = entity;
            g.MouseLeftButtonDown += todayPage.TodayLink_MouseLeftButtonUp;
        }

        /// <summary>
        /// Returns the current month and day as two-digit numbers joined by a dot, so month 3 and
        /// day 7 give "03.07"; on any exception it returns an empty string.
        /// </summary>
        private string getToday()
        {
            DateTime dt;
            string today = "";
            try
            {
                dt = System.DateTime.Now;
                int month = dt.Month;
                today = month.ToString("D2") + "." +  dt.Day.ToString("D2");
            }
            catch (Exception)
            {
                today = "";
            }
            return today;
        }
    }
}
