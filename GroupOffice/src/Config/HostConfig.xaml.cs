/*
 * Dialog for entering the server address as a host plus an optional context path. On load it shows
 * the stored host and context joined together. On confirm, an empty entry is refused and an
 * unchanged entry closes with true. A changed entry starts a LoginWorker init command whose
 * completion handler parses the text, stores scheme, host and context, and closes with true.
 * Cancel and Escape close with false.
 */
using GroupOffice.Common;
using GroupOffice.Common.BaseWindow;
using GroupOffice.Common.Sqlite;
using GroupOffice.Login.Worker;
using GroupOffice.Main;
using GroupOffice.NoteMail.TransObject;
using GroupOffice.Properties;
using GroupOffice.Util;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GroupOffice.Config
{
    /// <summary>
    /// hostconfig.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class HostConfig : Common.BaseWindow.BaseWindow
    {
        HostConfigDataContext dataContext = new HostConfigDataContext();

        public HostConfig() : base()
        {
            InitializeComponent();
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {

            initializeBaseWindow();

            this.DisableMaximizeButton();
            this.Icon = ImageUtil.IconToBitmapFram(Properties.Resources.icon32, 0);
            this.DataContext = dataContext;
            dataContext.HostName = ApplicationConfigData.GetConfig().GetHost() + ApplicationConfigData.GetConfig().GetHostContext();

            this.SetParentWindowCenterPosition();
        }



        protected override void SetOnTitleLeft(ContentPresenter presenter)
        {
            this.SetTitleText(GroupOffice.Properties.Resources.LAB_HOSTCONFIG_TITLE, presenter);

        }

        private void _Confirm_Click(object sender, RoutedEventArgs e)
        {
            Confirm();

        }

        /// <summary>
        /// Shared by the Confirm button and Return in the host box, so both paths run the same
        /// checks.
        /// </summary>
        private void Confirm()
        {
            // 값 체크
            if (_Host.Text == null || _Host.Text.Equals(""))
            {
                GOMsgBox.Show(GroupOffice.Properties.Resources.LAB_HOST_INPUT, this);
                return;
            }

            // 값 변경시
            if (!_Host.Text.Equals(ApplicationConfigData.GetConfig().GetHost() + ApplicationConfigData.GetConfig().GetHostContext()))
            {
                // The entry is compared as typed, case included, against the stored host plus
                // context, so a change in case alone counts as a change.
                GroupOffice.Login.Worker.LoginWorker worker = new LoginWorker();
                // Runs when the worker reports completion. The result object is not inspected, and
                // nothing is written to the config until this point.
                worker.CommandComplete += delegate (CommandResultTO obj)
                {
                    string host = _Host.Text.ToLower();
                    if(host.ToLower().Contains("https://"))
                    {
                        // Only the https branch sets HttpsScope, to ALL; both branches record the
                        // protocol.
                        ApplicationCommonData.data.IsHttps = true;
                        ApplicationCommonData.data.HttpsScope = HttpsScope.ALL;
                        ApplicationConfigData.GetConfig().SetInitProtocal("https");
                        host = host.Replace("https://", "");
                    }
                    else
                    {
                        ApplicationCommonData.data.IsHttps = false;
                        ApplicationConfigData.GetConfig().SetInitProtocal("http");
                        host = host.Replace("http://", "");
                    }
                   
                    // Two slashes after the host, as in "abc/x/y", give three parts and the entry
                    // is rejected. A trailing slash, as in "abc/", gives an empty second part and
                    // a context of "/".
                    string[] hostlist = host.Split('/');
                    if (hostlist.Count() == 1)
                    {
                        ApplicationConfigData.GetConfig().SetHost(hostlist[0]);
                        ApplicationConfigData.GetConfig().SetHostContext("");

                        ApplicationCommonData.data.WasHost = hostlist[0];
                    }
                    else if (hostlist.Count() == 2)
                    {
                        ApplicationConfigData.GetConfig().SetHost(hostlist[0]);
                        ApplicationConfigData.GetConfig().SetHostContext("/" + hostlist[1]);

                        ApplicationCommonData.data.WasHost = hostlist[0];
                    }
                    else
                    {
                        // Returning here leaves the dialog open, but the protocol and IsHttps were
                        // already set above.
                        GOMsgBox.Show(GroupOffice.Properties.Resources.MSG_INVALID_HOST, this);
                        return;
                    }


                    this.DialogResult = true;
                };
                worker.InitAppAccountInfoCommand();
            }
            else
            {
                this.DialogResult = true;
            }
        }

        private void _Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        protected override void EscCloseEvent(object sender, KeyEventArgs e)
        {
            this.DialogResult = false;
        }

        private void _Host_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.Confirm();
            }
        }
    }
}
