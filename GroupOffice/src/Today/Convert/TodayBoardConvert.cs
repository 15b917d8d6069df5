/*
 * WPF multi-value converter that builds the board section of the Today page from value[0], cast to
 * TodayBoardTO, and value[1], the TodayPage. TodayUtil supplies the frame and sets its title and
 * icon. Each post then gets a fresh card parsed from today_mail.xaml, filled by setBoardView and
 * appended to the _contents panel. An empty list or null data adds the empty view instead.
 * Exceptions are logged and null is returned to the binding.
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
    class TodayBoardConvert : IMultiValueConverter {

        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            try {
                TodayBoardTO to = value[0] as TodayBoardTO;
                StackPanel rootContainer = TodayUtil.getFrame();

                TodayUtil.setAppNameAndIcon(rootContainer, to.localViewName, "board", value[1] as TodayPage);

                StackPanel _contents = (StackPanel)rootContainer.FindName("_contents");
                if ((to.data != null) && (to.data.Count > 0)) {
                    for (int i = 0; i < to.data.Count; i++) {
                        bool isLast = ((i == to.data.Count - 1) ? true : false);
                        TodayBoardEntity entity = to.data[i];
                        FileStream fileStream;
                        string path = System.Windows.Forms.Application.StartupPath + "/Today/UIContent/today_mail.xaml";
                        // A new parse per post, since each card must be a separate element
                        // instance.
                        fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                        Grid calCardView = XamlReader.Load(fileStream) as Grid;
                        fileStream.Close();
                        setBoardView(calCardView, entity, isLast, value[1] as TodayPage);
                        _contents.Children.Add(calCardView);
                    }
                }
                else {
                    _contents.Children.Add(TodayUtil.setEmptyView(GroupOffice.Properties.Resources.NO_BOARD_DATA));
                }
                return rootContainer;
            }
            catch (Exception e) {
                // Null nested fields such as writer or boardMasterOwner surface here as
                // exceptions.
                Logger.writeError("TodayBoardConvert Exception " + e.Message);
            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private void setBoardView(Grid g, TodayBoardEntity entity, bool isLast, TodayPage todayPage)
        {
            TextBlock content_creater = (TextBlock)g.FindName("content_creater");
            TextBlock content_title = (TextBlock)g.FindName("content_title");
            TextBlock content_date = (TextBlock)g.FindName("content_date");
            TextBlock today_board = (TextBlock)g.FindName("today_board");

            if (isLast)
            {
                Separator card_divider = (Separator)g.FindName("card_divider");
                card_divider.Visibility = Visibility.Collapsed;
            }

            // The board path line is hidden in the shared template and shown only here, as the
            // owner, then " > ", then the board name.
            today_board.Visibility = Visibility.Visible;
            today_board.Text = entity.boardMasterOwner.ownerInfo + " > " + entity.boardName;
            content_creater.Text = " | " + entity.writer.name + " " + entity.writer.positionName;
            content_date.Text = TimeUtil.GetSocialTime(entity.createdAt);

            // Posts marked stickable also show the speaker icon; for the others the icon stays as
            // the template has it.
            if (entity.stickable)
            {
                Image ic_speaker = (Image)g.FindName("ic_speaker");
                ic_speaker.Visibility = Visibility.Visible;
            }

            string temp = string.Empty;
            // Only null falls back to summary; an empty title is kept and shows as blank.
            if (entity.title != null)
            {
                temp = entity.title;
            }
            else
            {
                temp = entity.summary;
            }

            content_title.Text = HttpUtility.HtmlDecode(temp);
            // Tag carries the entity so TodayPage's click handler knows which post was pressed.
            g.Tag = entity;
            g.MouseLeftButtonDown += todayPage.TodayLink_MouseLeftButtonUp;
        }

    }
}
