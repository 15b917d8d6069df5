/*
 * Code-behind for the Today page. The constructor binds a TodayPageDataContext and creates the
 * TodayMgt that fills the card list. It also creates an AutoUpdater tied to the main window and
 * that manager, then requests the home menu. The click handlers turn a clicked card or app header
 * into a relative web path and open it through ControlUtil.OpenGOGate. Converters attach
 * TodayLink_MouseLeftButtonUp to each card Grid, whose Tag holds the entity. Manual refresh and
 * refreshData both go through refreshHomeMenu, which skips the call while requests are pending.
 */
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Config;
using GroupOffice.Today.Model;
using GroupOffice.Util;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Web.Script.Serialization;

namespace GroupOffice.Today
{
    public partial class TodayPage : Page
    {
        TodayMgt TodayMgt;

        AutoUpdater autoUpdater;

        /// <summary>
        /// Public so TodayMgt can set LastUpdateTime, which the page's bindings read.
        /// </summary>
        public TodayPageDataContext dataContext;

        public TodayPage(Window window)
        {
            InitializeComponent();
            dataContext                 = new TodayPageDataContext();
            DataContext                 = dataContext;
            TodayMgt                    = new TodayMgt(this, window);
            // The window must be the application's MainWindow, since any other Window makes this
            // cast throw.
            autoUpdater                 = new AutoUpdater((Main.MainWindow)window, TodayMgt);
            // Init runs last, after the manager exists, because it starts the first non-refresh
            // home-menu load.
            Init();

        }

        public void DestroyPage() {
            // Only the auto updater is closed here; the manager and its list are left as they are.
            autoUpdater.Close();
        }

        private void Init() {
            TodayMgt.getHomeMenu(false);
        }

        public void refreshData() {
            TodayMgt.refreshHomeMenu();    
        }

        /// <summary>
        /// The sender's Tag must be an app-name string. The exact type checks mean subclasses of
        /// Image or TextBlock are ignored. An app name not in the menu gives an empty url.
        /// </summary>
        internal void TodayImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender.GetType() == typeof(Image))
            {
                if (((Image)sender).Tag.GetType() == typeof(string))
                {
                    string appName = ((Image)sender).Tag as string;
                    ControlUtil.OpenGOGate(TodayMgt.getMemuUrl(appName));
                }
            }
            else if (sender.GetType() == typeof(TextBlock))
            {
                if (((TextBlock)sender).Tag.GetType() == typeof(string))
                {
                    string appName                  = ((TextBlock)sender).Tag as string;                
                    ControlUtil.OpenGOGate(TodayMgt.getMemuUrl(appName));
                }
            }
        }

        internal void TodayLink_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            string restURL            = string.Empty;
            // Matching is by exact runtime type of the Tag, and the branch whose entity type
            // equals it builds the path. With no match the path stays empty and is still passed
            // on.
            if(((Grid)sender).Tag.GetType() == typeof(Today.TransObject.TodayMailMessageEntity))
            {

                Today.TransObject.TodayMailMessageEntity mailEntity = ((Grid)sender).Tag as Today.TransObject.TodayMailMessageEntity;
                // The mail folder name is URL-encoded here, and the whole path is encoded again
                // before it is opened.
                restURL                                             = UrlManager.MAIL_BASIC_URL
                                                                       + "?work=read&folder=" + StringUtil.UrlEncode(mailEntity.folderFullName) +
                                                                       "&uid=" + mailEntity.id;
            }
            else if (((Grid)sender).Tag.GetType() == typeof(Today.TransObject.TodayApprovalEntity))
            {

                Today.TransObject.TodayApprovalEntity approvalEntity = ((Grid)sender).Tag as Today.TransObject.TodayApprovalEntity;
                restURL                                              = "/app/approval/document/" + approvalEntity.id;
            }
            else if (((Grid)sender).Tag.GetType() == typeof(Today.TransObject.TodayBoardEntity))
            {
                Today.TransObject.TodayBoardEntity boardEntity       = ((Grid)sender).Tag as Today.TransObject.TodayBoardEntity;
                restURL                                              = "/app/board/" + boardEntity.boardId + "/post/" + boardEntity.id;

            }
            else if (((Grid)sender).Tag.GetType() == typeof(Today.TransObject.TodayCalenderEntity))
            {

                Today.TransObject.TodayCalenderEntity calendarEntity = ((Grid)sender).Tag as Today.TransObject.TodayCalenderEntity;
                restURL                                              = "/app/calendar/" + calendarEntity.calendarId + "/event/" + calendarEntity.id;

            }
            else if (((Grid)sender).Tag.GetType() == typeof(Today.TransObject.TodaySurvayEntity))
            {

                Today.TransObject.TodaySurvayEntity surveyEntity     = ((Grid)sender).Tag as Today.TransObject.TodaySurvayEntity;
                restURL                                              = "/app/survey/" + surveyEntity.id;
            }
            else if (((Grid)sender).Tag.GetType() == typeof(Today.TransObject.TodayTaskEntity))
            {

                Today.TransObject.TodayTaskEntity taskEntity         = ((Grid)sender).Tag as Today.TransObject.TodayTaskEntity;
                restURL                                              = "/app/task/" + taskEntity.id + "/detail";
            }
            else if (((Grid)sender).Tag.GetType() == typeof(Today.TransObject.TodayReportEntity))
            {

                Today.TransObject.TodayReportEntity reportEntity     = ((Grid)sender).Tag as Today.TransObject.TodayReportEntity;
                // Reports open at their series id rather than at the single entry.
                restURL                                              = "/app/report/series/" + reportEntity.series.id;
            }

            ControlUtil.OpenGOGate(StringUtil.UrlEncode(restURL));
        }

        private void TodayRefreshButton_Click(object sender, RoutedEventArgs e)
        {
            TodayMgt.refreshHomeMenu();
        }
    }
}
