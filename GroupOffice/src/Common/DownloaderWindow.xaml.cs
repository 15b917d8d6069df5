using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using GroupOffice.Common.Server;
using GroupOffice.Config;
using GroupOffice.Util;
using Microsoft.Win32;

namespace GroupOffice.Common
{
    /// <summary>
    /// 쪽지 첨부파일 내려받기 : 저장할 곳을 묻고, 진행을 보여 주고, 끝나면 닫는다.
    /// </summary>
    public partial class DownloaderWindow : BaseWindow.BaseWindow
    {
        private string mUrl;
        private string mFileName;
        private ServerData mServerData;

        public DownloaderWindow(Window parent, string url, string fileName)
        {
            mParentWindow = parent;
            if (parent != null)
            {
                Owner = parent;
            }
            mUrl = url.StartsWith("http://") || url.StartsWith("https://") ? url : UrlManager.getDefaultServerURL() + url;
            mFileName = fileName;

            InitializeComponent();
            this.Icon = ImageUtil.IconToBitmapFram(Properties.Resources.icon32, 0);
        }

        protected override void SetOnTitleLeft(ContentPresenter presenter)
        {
            SetTitleText(Properties.Resources.LAB_DOWNLOADING, presenter);
            base.SetOnTitleLeft(presenter);
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            initializeBaseWindow();
            DisableMaximizeButton();
            SetParentWindowCenterPosition();

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = mFileName;
            dialog.InitialDirectory = ApplicationConfigData.GetConfig().GetDownloadPath();
            // ShowDialog returns false or null on cancel. The window then closes, and no
            // ServerData is created.
            if (dialog.ShowDialog(this) != true)
            {
                Close();
                return;
            }
            _FileName.Text = Path.GetFileName(dialog.FileName);

            mServerData = new ServerData();
            mServerData.delegateServerDataStatus += new ServerData.DelegateServer((obj) =>
            {
                DownUploadStatusInfo status = obj as DownUploadStatusInfo;
                // A total size of 0 would divide by zero, so such updates are dropped. The value
                // is a percent: 512 of 2048 bytes gives 25.
                if (status != null && status.totalSize > 0)
                {
                    Dispatcher.BeginInvoke(new Action(() => _Progress.Value = status.currentSize * 100.0 / status.totalSize));
                }
            });
            mServerData.delegateServerData += new ServerData.DelegateServer((obj) =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    DownloadFileTO dfto = obj as DownloadFileTO;
                    // Anything other than a DownloadFileTO with code SUCCESS counts as a failure.
                    // A GOException or an error reply is shown before closing.
                    if (dfto == null || !GOExCode.SUCCESS.Equals(dfto.code))
                    {
                        Logger.writeError("DownloaderWindow download fail url=" + mUrl);
                        if (obj is GOException)
                        {
                            GOMsgBox.Show((GOException)obj, this);
                        }
                        else if (dfto != null)
                        {
                            GOMsgBox.Show(dfto, this);
                        }
                    }
                    // The window closes on success and on failure alike.
                    Close();
                }));
            });
            mServerData.DownloadFile<DownloadFileTO>(mUrl, dialog.FileName, new DownloadFileTO());
        }

        private void _Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel before the download starts finds mServerData null and only closes.
            if (mServerData != null)
            {
                mServerData.CancelWorker();
            }
            Close();
        }
    }
}
