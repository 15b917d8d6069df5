/*
 * WPF multi-value converter that builds the mail section of the Today page from value[0], cast to
 * TodayMailTO, and value[1], the TodayPage. Messages come from to.data.messageList. Each becomes a
 * card parsed from today_mail.xaml and filled by setMailView, or the empty view is shown when the
 * list is null or empty. Received times are converted from the dateUtc string to local time before
 * TimeUtil formats them. Exceptions are logged and null is returned.
 */
using GroupOffice.Today.TransObject;
using GroupOffice.Util;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Web;

namespace GroupOffice.Today.Convert {
    class TodayMailConvert : IMultiValueConverter {

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            try {
                TodayMailTO to = value[0] as TodayMailTO;
                StackPanel rootContainer = TodayUtil.getFrame();

                TodayUtil.setAppNameAndIcon(rootContainer, to.localViewName, "mail", value[1] as TodayPage);

                StackPanel _contents = (StackPanel)rootContainer.FindName("_contents");
                // Only messageList is checked for null; a null to.data throws and the section
                // comes back null.
                if ((to.data.messageList != null) && (to.data.messageList.Count > 0)) {
                    for (int i = 0; i < to.data.messageList.Count; i++) {
                        bool isLast = ((i == to.data.messageList.Count - 1) ? true : false);
                        TodayMailMessageEntity entity = to.data.messageList[i];
                        FileStream fileStream;
                        string path = System.Windows.Forms.Application.StartupPath + "/Today/UIContent/today_mail.xaml";
                        fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                        Grid calCardView = XamlReader.Load(fileStream) as Grid;
                        fileStream.Close();

                        setMailView(calCardView, entity, isLast, value[1] as TodayPage);
                        _contents.Children.Add(calCardView);
                    }
                }
                else {
                    _contents.Children.Add(TodayUtil.setEmptyView(GroupOffice.Properties.Resources.NO_MAIL_DATA));
                }
                return rootContainer;

            }
            catch (Exception e) {
                Logger.writeError("TodayMailConvert Exception " + e.Message);
            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private void setMailView(Grid g, TodayMailMessageEntity entity, bool isLast, TodayPage todayPage)
        {
            TextBlock content_creater = (TextBlock)g.FindName("content_creater");
            TextBlock content_title = (TextBlock)g.FindName("content_title");
            TextBlock content_date = (TextBlock)g.FindName("content_date");

            if (isLast)
            {
                Separator card_divider = (Separator)g.FindName("card_divider");
                card_divider.Visibility = Visibility.Collapsed;
            }

            content_date.Text = getSocialTimeForMail(entity.dateUtc);
            // Only the sender name is shown, with no position.
            content_creater.Text = " | " + entity.name;

            // A subject that is null or only whitespace shows NO_MAIL_TITLE instead.
            if (entity.subject != null && entity.subject.Trim().Count() > 0)
            {
                content_title.Text = HttpUtility.HtmlDecode(entity.subject);
            }
            else
            {
                content_title.Text = GroupOffice.Properties.Resources.NO_MAIL_TITLE;
            }
            g.Tag = entity;
            g.MouseLeftButtonDown += todayPage.TodayLink_MouseLeftButtonUp;
        }

        /// <summary>
        /// Parses the string with DateTime.Parse in the current culture, shifts it to local time
        /// and re-formats it with milliseconds and offset for GetSocialTime. TimeZone.ToLocalTime
        /// leaves a Local-kind value as it is, which is what Parse returns when the string has Z or
        /// an offset; it treats other kinds as UTC. A string Parse cannot read throws
        /// FormatException, which ends in Convert's catch.
        /// </summary>
        private string getSocialTimeForMail(string receiveTime)
        {
            DateTime dt = DateTime.Parse(receiveTime);
            TimeZone localTime = TimeZone.CurrentTimeZone;
            return TimeUtil.GetSocialTime(localTime.ToLocalTime(dt).ToString("yyyy-MM-ddTHH:mm:ss.fffzzz"));
        }


    }
}
