/*
 * Password prompt kept as a single shared instance. GetUnlockConfirmDialog creates it on first
 * use, and ReleaseDialog closes it and clears the reference. PasswordCheck runs from the Confirm
 * button or Return and compares the entered text with the stored password. On a match it closes
 * with true; otherwise it shows a mismatch message and stays open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms;

using GroupOffice.Common;
using GroupOffice.Common.BaseWindow;
using GroupOffice.Util;
using GroupOffice.Common.Control;
using GroupOffice.Main;
using GroupOffice.NoteMail.TransObject;

namespace GroupOffice.Config
{
    /// <summary>
    /// unlockconfirmwindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UnlockConfirmWindow : Common.BaseWindow.BaseWindow
    {
        // 싱글톤
        private static UnlockConfirmWindow mInstance;
        private UnlockConfirmWindowDataContext mDataContext = new UnlockConfirmWindowDataContext();

        public UnlockConfirmWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the cached instance. A WPF window cannot be shown again after it has closed, so
        /// ReleaseDialog must run before the next call if the previous instance was closed.
        /// </summary>
        public static UnlockConfirmWindow GetUnlockConfirmDialog()
        {
            if (mInstance == null)
            {
                mInstance = new UnlockConfirmWindow();
            }
            return mInstance;
        }

        public static void ReleaseDialog()
        {
            if (mInstance != null)
            {
                mInstance.Close();
                mInstance = null;
            }
        }


        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            initializeBaseWindow();

            this.DisableMaximizeButton();
            this.Icon = ImageUtil.IconToBitmapFram(Properties.Resources.icon32, 0);
            this.SetParentWindowCenterPosition();

            this.DataContext = this.mDataContext;
        }


        protected override void SetOnTitleLeft(ContentPresenter presenter)
        {
            this.SetTitleText(GroupOffice.Properties.Resources.MENU_UNLOCK, presenter);

        }

        private void _password_PasswordKeyDownEvent(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                this.PasswordCheck();
            }
        }

        /// <summary>
        /// Reads the password control directly rather than the data context and converts its secure
        /// text to a plain string for the comparison. On a match it raises a notification event
        /// with a new NoteMailCountTO before closing.
        /// </summary>
        private void PasswordCheck()
        {
            if (ApplicationConfigData.GetConfig().GetPassword().Equals(StringUtil.convertUnSecureString(_password.PasswordText)))
            {
                TaskBarNotiEventHandler.Instance().NotyNotiEvent(new NoteMailCountTO());
                this.DialogResult = true;
            }
            else
            {
                GOMsgBox.Show(GroupOffice.Properties.Resources.MSG_PWD_NOT_MATCH, this);
            }
        }

        private void _Confirm_Click(object sender, RoutedEventArgs e)
        {
            this.PasswordCheck();
        }

        private void _Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

    }
}
