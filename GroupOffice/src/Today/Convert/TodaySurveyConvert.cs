/*
 * WPF multi-value converter that builds the survey section of the Today page from value[0], cast
 * to TodaySurveyTO, and value[1], the TodayPage. Each survey gets a card parsed from
 * today_mail.xaml and filled by setSurvayView. That card shows the creator in the survey-specific
 * text line, the start and end as month-day pairs, and a response badge chosen by
 * getResponseStatus. With no data the empty view is added. Exceptions are logged and null is
 * returned.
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
using System.Windows.Media.Imaging;
using System.Web;

namespace GroupOffice.Today.Convert
{
    class TodaySurveyConvert : IMultiValueConverter {

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                TodaySurveyTO to = value[0] as TodaySurveyTO;
                StackPanel rootContainer = TodayUtil.getFrame();

                TodayUtil.setAppNameAndIcon(rootContainer, to.localViewName, "survey", value[1] as TodayPage);

                StackPanel _contents = (StackPanel)rootContainer.FindName("_contents");
                if ((to.data != null) && (to.data.Count > 0))
                {
                    for (int i = 0; i < to.data.Count; i++)
                    {
                        bool isLast = ((i == to.data.Count - 1) ? true : false);
                        TodaySurvayEntity entity = to.data[i];
                        FileStream fileStream;
                        string path = System.Windows.Forms.Application.StartupPath + "/Today/UIContent/today_mail.xaml";
                        fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                        Grid calCardView = XamlReader.Load(fileStream) as Grid;
                        fileStream.Close();

                        setSurvayView(calCardView, entity, isLast, value[1] as TodayPage);
                        _contents.Children.Add(calCardView);
                    }
                }
                else
                {
                    _contents.Children.Add(TodayUtil.setEmptyView(GroupOffice.Properties.Resources.NO_SURVEY_DATA));
                }
                return rootContainer;
            }
            catch (Exception e)
            {
                Logger.writeError("TodaySurveyConvert Exception " + e.Message);
            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private void setSurvayView(Grid g, TodaySurvayEntity entity, bool isLast, TodayPage todayPage)
        {
            TextBlock content_creater = (TextBlock)g.FindName("content_creater");
            TextBlock content_title = (TextBlock)g.FindName("content_title");
            TextBlock content_date = (TextBlock)g.FindName("content_date");
            TextBlock surver_creater = (TextBlock)g.FindName("surver_creater");
            // The shared creator line is collapsed and replaced by surver_creater, whose text is
            // set with no " | " prefix.
            content_creater.Visibility = Visibility.Collapsed;
            surver_creater.Visibility = Visibility.Visible;

            surver_creater.Text = entity.creator.name + " " + entity.creator.position;
            // Both ends are cut to their month-day part, giving text such as "05-03 ~ 05-10".
            content_date.Text = getDateOnlyMMDD(entity.startTime, ' ' ) + " ~ " + getDateOnlyMMDD(entity.endTime, ' ' );

            Image nodata_img1 = (Image)g.FindName("nodata_img1");
            Image nodata_img1_1 = (Image)g.FindName("nodata_img1_1");
            TextBlock nodata_txt1 = (TextBlock)g.FindName("nodata_txt1");
            nodata_img1.Visibility = Visibility.Visible;
            nodata_img1_1.Visibility = Visibility.Visible;
            nodata_txt1.Visibility = Visibility.Visible;
            // Sets the badge text and, for any status other than done, swaps in the delay images.
            getResponseStatus(entity.responseStatus, nodata_txt1, nodata_img1, nodata_img1_1);
            
            content_title.Text = HttpUtility.HtmlDecode(entity.title);
            
            if (isLast)
            {
                Separator card_divider = (Separator)g.FindName("card_divider");
                card_divider.Visibility = Visibility.Collapsed;
            }
            // Tag lets TodayPage's click handler find the survey behind the card.
            g.Tag = entity;
            g.MouseLeftButtonDown += todayPage.TodayLink_MouseLeftButtonUp;

        }

        /// <summary>
        /// Exactly "done" gives LABEL_DONE and keeps the template images; the match is
        /// case-sensitive and null does not match. Any other value gives LABEL_NONE and swaps both
        /// badge images for the delay pair from Properties.Resources via ImageUtil.
        /// </summary>
        private void getResponseStatus(string responseStatus, TextBlock state,  Image nodata_img1, Image nodata_img1_1)
        {
            if("done".Equals(responseStatus))
            {
                state.Text = GroupOffice.Properties.Resources.LABEL_DONE;
            }
            else
            {
                state.Text = GroupOffice.Properties.Resources.LABEL_NONE;
                nodata_img1.Source = ImageUtil.ResourceToBitmapImage(Properties.Resources.today_card_badge_delay);

                nodata_img1_1.Source = ImageUtil.ResourceToBitmapImage(Properties.Resources.today_card_badge_delay_bg);
            }
        }

        /// <summary>
        /// Takes the text before the first split character, splits it on '-' and returns the second
        /// and third parts, so "YYYY-05-03 10:00" with ' ' gives "05-03". Fewer than three dash
        /// parts throws IndexOutOfRangeException, and a null time throws as well; either ends in
        /// Convert's catch.
        /// </summary>
        private string getDateOnlyMMDD(string startTime, char split)
        {
            string dateWithTime = startTime.Split(split)[0];
            string[] dateArr = dateWithTime.Split('-');
            /* startTime data type is like [yyyy-mm-dd] */
            return dateArr[1] + "-" + dateArr[2];
        }

    }
}
