/*
 * Shows the running assembly's version in a small window and lets the user mail the application
 * log. The constructor binds a VersionWindowDataContext, and the Loaded handler fills its Version,
 * then centers the window on its parent. Esc closes the window. Triple-clicking the company label
 * makes the send-log button visible. That button's handler builds a mail with user, host and
 * version details, attaches a per-company copy of the log file and sends it over SMTP using
 * settings from ApplicationConfigData. A failure while copying or sending is logged and reported
 * with the same error message.
 */
using System.Windows;

using GroupOffice.Common.BaseWindow;
using GroupOffice.Common;
using GroupOffice.Util;
using Logger = GroupOffice.Util.Logger;

using System.Web.Script.Serialization;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using GroupOffice.Common.Server;
using GroupOffice.Common;
using System.Net.Mail;
using System.Net;
using System.Windows.Controls;
using System.Windows.Input;

namespace GroupOffice.Config
{
    /// <summary>
    /// VersionWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class VersionWindow : BaseWindow
    {
        /// <summary>
        /// Created once in the constructor and kept, so the Loaded handler can update the same
        /// object the view is bound to.
        /// </summary>
        private VersionWindowDataContext versionWindowDataContext;

        public VersionWindow()
        {
            InitializeComponent();
            this.Icon = ImageUtil.IconToBitmapFram(Properties.Resources.icon32, 0);
            // 데이터 context 공통
            versionWindowDataContext = new VersionWindowDataContext();
            // Bound before Loaded runs, so setting Version later reaches the view through its
            // change notice.
            this.DataContext = versionWindowDataContext;
	    }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            initializeBaseWindow();
            DisableMaximizeButton();

            Assembly a = Assembly.GetExecutingAssembly();
            Version v = a.GetName().Version;

            versionWindowDataContext.Version = v.ToString();

            SetParentWindowCenterPosition();
        }

        /// <summary>
        /// BaseWindow Title 설정 처리
        /// </summary>
        /// <param name="presenter"></param>
        protected override void SetOnTitleLeft(ContentPresenter presenter)
        {
            SetTitleText(Properties.Resources.LAB_VERSION_TITLE, presenter);
        }
        /// <summary>
        /// Esc=>Close 이벤트 정의
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void EscCloseEvent(object sender, KeyEventArgs e)
        {
            this.Close();
        }


        private void _CompanyName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // ClickCount counts rapid successive clicks, so this fires on a triple click or
            // longer.
            if (3 <= e.ClickCount)
            {
                // The button takes the window's own visibility, which is Visible while the window
                // is on screen.
                _SendLogFileButton.Visibility = this.Visibility;
            }
        }

        private void _SendLogFileButton_Click(object sender, RoutedEventArgs e)
        {
            string fromEmailAddress = "log-collector@company.example";
            string toEmailAddress = "log-report@company.example";
            string uploadEmailSubject = "[" + ApplicationCommonData.data.CurruntCompany.CompanyName + "] "
                                        + ApplicationCommonData.data.My.UserName
                                        + "(" + ApplicationCommonData.data.My.LoginId + ") PC 메신저 Log";
            string uploadEmailContent = "로그 발송 사용자 정보\n"
                                         + "- ID : " + ApplicationConfigData.GetConfig().GetUserID()
                                         + "\n- NAME : " + ApplicationCommonData.data.My.UserName
                                         + "\n- HOST : " + UrlManager.getDefaultServerURL()
                                         + "\n- COMPANY : " + ApplicationCommonData.data.CurruntCompany.CompanyName
                                         + "\n- VERSION : " + ControlUtil.GetAppVersionString()
                                         + "\n- VALID DOT NET : " + ControlUtil.IsValidDotNetVersion()
                                         + "\n";
            
            MailMessage message = new MailMessage();
            message.From = new MailAddress(fromEmailAddress);
            message.To.Add(new MailAddress(toEmailAddress));
            message.Subject = uploadEmailSubject;
            message.Body = uploadEmailContent;

            //로그파일을 분리하여 관리 시작
            string originalLogPath = FileUtil.GetApplicationLogPath() + "\\groupoffice.log";
            // The mail carries a copy named after the current company rather than the live log.
            // The copy is removed in the finally block below.
            string storedLogPath = FileUtil.GetApplicationLogPath() + "\\groupoffice-" + ApplicationCommonData.data.CurruntCompany.CompanyName + ".log";
            try
            {
                // Passing true overwrites a copy left from an earlier run. On failure the method
                // returns before any SMTP work, so the built message is never sent.
                File.Copy(originalLogPath, storedLogPath, true);
            }
            catch (Exception ex)
            {
                Logger.writeError(ex.ToString());
                GOMsgBox.Show(Properties.Resources.MSG_SEND_LOG_ERROR);
                return;
            }

            Attachment attach = new Attachment(storedLogPath);
            message.Attachments.Add(attach);

            // If no SMTP host is configured, the mail goes to the application's WasHost instead.
            String host = StringUtil.isEmpty(ApplicationConfigData.GetConfig().GetSmtpHost()) == true ? ApplicationCommonData.data.WasHost : ApplicationConfigData.GetConfig().GetSmtpHost();
            SmtpClient smtp = new SmtpClient(host);
            smtp.Host = host;
            smtp.UseDefaultCredentials = false;
            smtp.EnableSsl = ApplicationCommonData.data.IsHttps;
            smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
            smtp.Credentials = new NetworkCredential(ApplicationConfigData.GetConfig().GetUserID(), ApplicationConfigData.GetConfig().GetPassword());

            try
            {
                // The port is parsed inside the try, so a non-numeric port setting takes the same
                // log-and-message path as a failed send.
                smtp.Port = int.Parse(ApplicationConfigData.GetConfig().GetSmtpPort());
                smtp.Send(message);
            }
            catch (Exception ex)
            {
                Logger.writeError(ex.ToString());
                GOMsgBox.Show(Properties.Resources.MSG_SEND_LOG_ERROR);
                return;
            }
            finally {
                // This runs on success and on the early return alike. The attachment is disposed
                // before the copy is deleted, so its hold on the file is released first.
                smtp.Dispose();
                attach.Dispose();
                File.Delete(storedLogPath);
            }

            // Reached only when Send returned without an exception.
            GOMsgBox.Show(Properties.Resources.LAB_UPLOAD_COMPLETE);
        }
    }
}
