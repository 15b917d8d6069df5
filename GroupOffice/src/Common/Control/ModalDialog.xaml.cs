/*
 * Shows a message inside its host window without opening a separate window. The dialog starts
 * hidden, and ShowHandlerDialog sets the bound Message text before making it visible.
 * HideHandlerDialog hides it again. The cancel button hides it first and then raises Cancel, so
 * handlers run with the dialog already hidden.
 */
using System.Windows;
using System.Windows.Controls;

namespace GroupOffice.Common.Control
{
    public partial class ModalDialog : UserControl
    {
        private UIElement _parent;

        #region Property
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(ModalDialog), new UIPropertyMetadata(string.Empty));
        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }
        #endregion


        public delegate void DelegateCancel();
        /// <summary>
        /// The empty default handler lets Cancel() be invoked with no null check, even when nothing
        /// has subscribed.
        /// </summary>
        public event DelegateCancel Cancel = delegate { };

        public ModalDialog()
        {
            InitializeComponent();
            // Hidden, unlike Collapsed, keeps the control's layout space while it is not shown.
            Visibility = System.Windows.Visibility.Hidden;
        }

        public void SetParent(UIElement parent)
        {
            _parent = parent;
        }

        public void ShowHandlerDialog(string message)
        {
            Message = message;
            Visibility = System.Windows.Visibility.Visible;
        }

        public void HideHandlerDialog()
        {
            Visibility = System.Windows.Visibility.Hidden;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            HideHandlerDialog();
            Cancel();
        }
    }
}
