/*
 * When it loads, the window starts an UpdateWorker with the parsed arguments, moves the progress
 * bar and message with each status report, and on completion either starts the returned file or
 * shows the error. In both cases it then shuts the application down. isUpdating guards closing:
 * while the worker runs, an urgent update cannot be closed, and for any other update the user must
 * confirm before the worker is cancelled.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using GroupOffice.Common;
using GroupOffice.Config;
using GroupOffice.Util;
using GOUpdate.Entity;
using GOUpdate.Worker;

namespace GOUpdate
{
    /// <summary>
    /// 업데이트 창: 버전과 진행 상태를 보여주고, 받은 설치 파일을 실행
    /// </summary>
    public partial class UpdateWindow : GroupOffice.Common.BaseWindow.BaseWindow
    {
        private UpdateArgEntity mUpdateArg;
        private UpdateWorker mUpdateWorker;
        /// <summary>
        /// True from just before the command starts until CommandComplete runs; closing is only
        /// questioned while it is true.
        /// </summary>
        private bool isUpdating;

        internal UpdateWindow(UpdateArgEntity updateArg)
        {
            mUpdateArg = updateArg;
            InitializeComponent();
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            initializeBaseWindow();
            _Version.Text = mUpdateArg.version;

            mUpdateWorker = new UpdateWorker();
            mUpdateWorker.CommandStatus += (status) =>
            {
                // Status reports are cast to DownUploadStatusInfo, so the worker must report that
                // type.
                DownUploadStatusInfo info = (DownUploadStatusInfo)status;
                _Progress.Value = info.currentSize;
                _Message.Text = info.messageKey;
            };
            mUpdateWorker.CommandComplete += (result) =>
            {
                isUpdating = false;
                if (result.code.Equals(GOExCode.SUCCESS))
                {
                    Logger.writeInfo("UpdateWindow/CommandComplete start " + result.obj);
                    // On success result.obj is the path of the received file, which is started as
                    // a separate process before this application exits.
                    Process.Start((string)result.obj);
                }
                else
                {
                    GOMsgBox.Show(result);
                }
                // Runs on failure as well as on success, after the error box is dismissed.
                Application.Current.Shutdown();
            };

            // Set before the command starts, so a close attempt during the download is
            // intercepted.
            isUpdating = true;
            mUpdateWorker.UpdateCommand(mUpdateArg);
        }

        private void BaseWindow_Closing(object sender, CancelEventArgs e)
        {
            if (!isUpdating)
            {
                return;
            }
            // Short-circuit order: an IMPORTANT_URGENT update refuses the close without asking;
            // otherwise any answer other than yes, including a dismissed box, keeps the window
            // open.
            if (UpdateArgEntity.IMPORTANT_URGENT.Equals(mUpdateArg.importance)
                || GOMsgBox.Show(Properties.Resources.LAB_UPDATE, Properties.Resources.ALERT_CANCEL_UPDATE, MsgBoxButtonType.YESNO) != true)
            {
                e.Cancel = true;
                return;
            }
            // Only a confirmed close reaches this point: the worker is told to cancel and the
            // window is allowed to close.
            mUpdateWorker.CancelWorker();
        }

        protected override void SetOnTitleLeft(ContentPresenter presenter)
        {
            SetTitleText(Properties.Resources.LAB_UPDATE, presenter);
        }
    }
}
