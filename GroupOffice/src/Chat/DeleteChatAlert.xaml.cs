/*
 * A confirmation dialog for leaving a chat room, with a checkbox that asks whether to delete the
 * conversation. The caller shows it as a dialog, reads DialogResult (true only on confirm), then
 * calls GetDeleteChecked.
 */
using System.Windows;
using System.Windows.Input;
using GroupOffice.Common.BaseWindow;
using GroupOffice.Util;
using Res = GroupOffice.Properties.Resources;

namespace GroupOffice.Chat
{
    /// <summary>
    /// 대화방 나가기 확인 (대화 내용 삭제 여부)
    /// </summary>
    public partial class DeleteChatAlert : BaseWindow
    {
        public DeleteChatAlert()
        {
            InitializeComponent();
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            initializeBaseWindow();
            DisableMaximizeButton();
            this.Icon = ImageUtil.IconToBitmapFram(Res.icon32);
            // Centers the dialog over its parent after the base window has been set up.
            SetParentWindowCenterPosition();
        }

        protected override void SetOnTitleLeft(System.Windows.Controls.ContentPresenter presenter)
        {
            SetTitleText(Res.LAB_ALIM, presenter);
        }

        public bool GetDeleteChecked()
        {
            // IsChecked is nullable, so an indeterminate checkbox counts as unchecked.
            return _DeleteCheck.IsChecked == true;
        }

        private void _Confirm_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void _Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        protected override void EscCloseEvent(object sender, KeyEventArgs e)
        {
            // Escape cancels like the cancel button, so the caller sees false.
            DialogResult = false;
        }
    }
}
