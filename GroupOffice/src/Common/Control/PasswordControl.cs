using System.Security;
using System.Windows.Controls;
using System.Windows.Input;

namespace GroupOffice.Common.Control
{
    // Password input of UnlockConfirmWindow (_password): the typed password as a SecureString,
    // and its key presses as PasswordKeyDownEvent.
    public class PasswordControl : UserControl
    {
        /// <summary>
        /// The PasswordBox is the whole content of this control.
        /// </summary>
        private PasswordBox mPasswordBox = new PasswordBox();

        public event KeyEventHandler PasswordKeyDownEvent;

        public PasswordControl()
        {
            Content = mPasswordBox;
            // Re-raises the box's key presses with this control as sender. Nothing is raised while
            // no handler is attached.
            mPasswordBox.KeyDown += (s, e) =>
            {
                if (PasswordKeyDownEvent != null)
                {
                    PasswordKeyDownEvent(this, e);
                }
            };
        }

        public SecureString PasswordText
        {
            get { return mPasswordBox.SecurePassword; }
        }
    }
}
