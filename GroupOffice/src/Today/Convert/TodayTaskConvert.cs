/*
 * Builds the Today page's task card from a multi-value binding whose first value is the
 * TodayTaskTO and whose second is the owning TodayPage. For each task it loads a new Grid from the
 * shared card XAML and appends it to the frame's "_contents" panel. setTaskView fills that Grid
 * with the department and folder line, the decoded title, a status or delay badge, and a lock icon
 * for private tasks. When there are no tasks, a placeholder view is shown instead. isDelay decides
 * lateness from the due-date string, and any error is logged and yields null.
 */
using GroupOffice.Today.TransObject;
using GroupOffice.Util;
using System;
using System.Windows.Controls;
using System.Windows;
using GroupOffice.Properties;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Data;
using System.Windows.Input;

namespace GroupOffice.Today.Convert
{
    class TodayTaskConvert : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter,
        System.Globalization.CultureInfo culture)
        {
            TodayTaskTO data       = value[0] as TodayTaskTO;
            // The frame is created before the try block, yet after a later failure the method
            // still returns null rather than this frame.
            StackPanel contentList = TodayUtil.getFrame();
            StackPanel _contents   = (StackPanel)contentList.FindName("_contents");

            try
            {
                TodayUtil.setAppNameAndIcon(contentList, data.localViewName, "task", value[1] as TodayPage);

                if (data.data != null && data.data.Count > 0)
                {
                    for (int i = 0; i < data.data.Count; i++)
                    {
                        bool isLast                  = (i == data.data.Count - 1);
                        TodayTaskEntity entity       = data.data[i];
                        // Uses the same card template as the report converter. It is reloaded per
                        // task because a WPF element can sit in only one panel.
                        string path                  = System.Windows.Forms.Application.StartupPath + @"/Today/UIContent/today_mail.xaml";
                        System.IO.FileStream fs      = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                        Grid grid                    = System.Windows.Markup.XamlReader.Load(fs) as Grid;
                        fs.Close();

                        // The owning page is passed along so each card can hook the page's click
                        // handler.
                        setTaskView(grid, entity, isLast, value[1] as TodayPage);

                        _contents.Children.Add(grid);
                    }
                } else {
                    _contents.Children.Add(TodayUtil.setEmptyView(Resources.NO_TASK_DATA));
                }

                return contentList;

            }
            catch (Exception e)
            {
                Logger.writeError("TodayTaskConvert Exception "+ e.Message);
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private void setTaskView(Grid g, TodayTaskEntity entity, bool isLast, TodayPage todayPage)
        {
            TextBlock content_creater    = (TextBlock)g.FindName("content_creater");
            TextBlock content_title      = (TextBlock)g.FindName("content_title");
            TextBlock content_date       = (TextBlock)g.FindName("content_date");
            content_date.Visibility      = Visibility.Hidden;

            content_creater.Text    = entity.deptName + " > " + entity.folderName;
            // Task names arrive HTML-encoded, so an entity such as &amp; is turned back into &
            // before display.
            content_title.Text      = System.Web.HttpUtility.HtmlDecode(entity.name);

            Image nodata_img1        = (Image)g.FindName("nodata_img1");
            Image nodata_img1_1      = (Image)g.FindName("nodata_img1_1");
            TextBlock nodata_txt1    = (TextBlock)g.FindName("nodata_txt1");
            nodata_img1.Visibility   = Visibility.Visible;
            nodata_txt1.Visibility   = Visibility.Visible;
            nodata_img1_1.Visibility = Visibility.Visible;

            // The server's delay flag is checked first. Without it, a due date already past marks
            // the task late. A task that is not late shows its status name in the badge text.
            if (entity.delay || isDelay(entity.dueDate))
            {
                nodata_txt1.Text    = Resources.LABEL_DELAY;
                nodata_img1.Source  
                    = ImageUtil.ResourceToBitmapImage(Resources.today_card_badge_delay);
                nodata_img1_1.Source
                    = ImageUtil.ResourceToBitmapImage(Resources.today_card_badge_delay_bg);
            }
            else {
                nodata_txt1.Text = entity.status.name;
            }
            
            // The lock icon is only ever made visible here. Non-private tasks keep whatever
            // visibility the template sets.
            if (entity.privateTask) {
                Image ic_lock         = (Image)g.FindName("ic_lock");
                ic_lock.Visibility    = Visibility.Visible;
            }

            if (isLast)
            {
                Separator card_divider         = (Separator)g.FindName("card_divider");
                card_divider.Visibility        = Visibility.Hidden;
            }

            // Tag keeps the entity so the page's click handler can open "/app/task/{id}/detail"
            // for it.
            g.Tag                              = entity;
            g.MouseLeftButtonDown             += new MouseButtonEventHandler(todayPage.TodayLink_MouseLeftButtonUp);
        }

        /// <summary>
        /// Returns true only when a due date is given and, once parsed by TimeUtil.parserDateTime,
        /// lies before the current local time. For example, a due date one hour ago gives true, and
        /// a null due date gives false.
        /// </summary>
        private bool isDelay(string dueDate) {

            if (dueDate != null)
            {
                DateTime dt = TimeUtil.parserDateTime(dueDate);
                if (DateTime.Now > dt)
                {
                    return true;
                }
            }

            return false;
        }

    }
}
