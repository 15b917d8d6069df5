/*
 * Modal notice window that shows a message passed to its constructor through a bound data context.
 * ShowDialog returns true when the Update button is clicked.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using GroupOffice.Util;
using GroupOffice.Common.Control;
using GroupOffice.Common;
using GroupOffice.Main;
using GroupOffice.Common.BaseWindow;
using GroupOffice.Login.Worker;
using GroupOffice.Properties;
using GroupOffice.NoteMail.TransObject;
using GroupOffice.Common.Sqlite;

namespace GroupOffice.Config
{
    public partial class UpdateAlimWindow : Common.BaseWindow.BaseWindow
    {
        UpdateAlimDataContext mDataContext;
        /// <summary>
        /// The data context is built and assigned in the constructor, so the message is bound
        /// before the window loads.
        /// </summary>
        public UpdateAlimWindow(string message) : base()
        {
            InitializeComponent();

            mDataContext = new UpdateAlimDataContext();

            var Assm = System.Reflection.Assembly.GetExecutingAssembly();
            var Info =
                    (AssemblyProductAttribute)Assm.GetCustomAttributes(typeof(AssemblyProductAttribute), false)[0];
           

            
            mDataContext.UpdateMessage = message;
            DataContext = mDataContext;
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            initializeBaseWindow();

            this.DisableMaximizeButton();
            this.SetParentWindowCenterPosition();
            this.Icon = ImageUtil.IconToBitmapFram(Properties.Resources.icon32, 0);
        }
        /// <summary>
        /// Setting DialogResult closes the modal window, so the caller gets true from ShowDialog
        /// and can act on it.
        /// </summary>
        private void Update_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
        protected override void SetOnTitleLeft(ContentPresenter presenter)
        {
            this.SetTitleText(GroupOffice.Properties.Resources.LAB_UPDATE_INFO, presenter);
        }
    }
}
