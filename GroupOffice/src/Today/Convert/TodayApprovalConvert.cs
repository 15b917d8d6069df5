/*
 * WPF multi-value converter that builds the approval section of the Today page from value[0], cast
 * to TodayApprovalTO, and value[1], the TodayPage. It takes a frame from TodayUtil and sets the
 * title, icon and count badge. For each approval it then loads a fresh card from today_mail.xaml,
 * fills it in setApprovalView and adds it to the frame's _contents panel. With no data an empty
 * view is added instead. Any exception is logged and null is returned.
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
    class TodayApprovalConvert : IMultiValueConverter {

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                TodayApprovalTO to = value[0] as TodayApprovalTO;
                StackPanel rootContainer = TodayUtil.getFrame();

                TodayUtil.setAppNameAndIcon(rootContainer, to.localViewName, "approval", value[1] as TodayPage);
                // The badge shows page.total, not the number of rows in data.
                TodayUtil.setAppCounteBadge(rootContainer, to.page.total);
                
                StackPanel _contents = (StackPanel)rootContainer.FindName("_contents");
                if ((to.data != null) && (to.data.Count > 0))
                {
                    for (int i = 0; i < to.data.Count; i++)
                    {
                        // Only the final card hides its divider line.
                        bool isLast = ((i == to.data.Count - 1) ? true : false);
                        TodayApprovalEntity entity = to.data[i];
                        FileStream fileStream;
                        string path = System.Windows.Forms.Application.StartupPath + "/Today/UIContent/today_mail.xaml";
                        // The file is read and parsed once per item because each card must be its
                        // own element; one Grid cannot sit in the panel twice.
                        fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                        Grid calCardView = XamlReader.Load(fileStream) as Grid;
                        fileStream.Close();

                        setApprovalView(calCardView, entity, isLast, value[1] as TodayPage);
                        _contents.Children.Add(calCardView);
                    }
                }
                else
                {
                    _contents.Children.Add(TodayUtil.setEmptyView(GroupOffice.Properties.Resources.NO_APPROVAL_DATA));
                }
                return rootContainer;
            }
            catch (Exception e)
            {
                // A failed cast, a missing template element or an unreadable file all end here,
                // and the binding gets null.
                Logger.writeError("TodayApprovalConvert Exception " + e.Message);
            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private void setApprovalView(Grid g, TodayApprovalEntity entity, bool isLast, TodayPage todayPage)
        {
            TextBlock content_creater = (TextBlock)g.FindName("content_creater");
            TextBlock content_title = (TextBlock)g.FindName("content_title");
            TextBlock content_date = (TextBlock)g.FindName("content_date");
            Image nodata_img1 = (Image)g.FindName("nodata_img1");
            Image nodata_img1_1 = (Image)g.FindName("nodata_img1_1");
            TextBlock nodata_txt1 = (TextBlock)g.FindName("nodata_txt1");
            // These three elements start hidden in the shared template; here they are shown so
            // they can carry the approval status text.
            nodata_img1.Visibility = Visibility.Visible;
            nodata_img1_1.Visibility = Visibility.Visible;
            nodata_txt1.Visibility = Visibility.Visible;

            content_creater.Text = " | " + entity.drafterName + " " + entity.drafterPositionName;
            content_title.Text = HttpUtility.HtmlDecode(entity.title);
            content_date.Text = TimeUtil.GetSocialTime(entity.draftedAt);
            nodata_txt1.Text = entity.apprStatusName;

            if (isLast)
            {
                Separator card_divider = (Separator)g.FindName("card_divider");
                card_divider.Visibility = Visibility.Collapsed;
            }
            // Tag holds the entity so the shared TodayPage click handler can tell which card was
            // pressed.
            g.Tag = entity;
            g.MouseLeftButtonDown += todayPage.TodayLink_MouseLeftButtonUp;
        }

    }
}
