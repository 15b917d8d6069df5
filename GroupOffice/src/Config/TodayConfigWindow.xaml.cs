/*
 * Lets the user edit the Today settings (mail box, mail term, read filter, auto refresh and its
 * period) and the display order of Today apps. On load, stored values from ApplicationConfigData
 * are copied into a bindable data context. A TodayWorker is then asked for the server's home menu
 * list, which is merged with the order saved locally for the current company. The up and down
 * buttons reorder a CompositeCollection in place. Confirm writes every value back, saves the
 * order, raises the reorder-complete event and closes; cancel and Esc close without saving.
 */
using GroupOffice.Common;
using GroupOffice.Common.BaseWindow;
using GroupOffice.Config;
using GroupOffice.Config.Today;
using GroupOffice.Properties;
using GroupOffice.Today;
using GroupOffice.Today.Worker;
using GroupOffice.Util;
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace GroupOffice.Config
{
    /// <summary>
    /// TodayConfigWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class TodayConfigWindow : BaseWindow
    {
        /// <summary>
        /// Set as the window's DataContext, so bound controls edit these values directly; nothing
        /// is written to the config until confirm.
        /// </summary>
        private TodayConfigurationWindowDataContext mDataCtx;
        /// <summary>
        /// Kept so Destroy can call ClearCommandCompleteDelegate on the worker created by
        /// setOrderedTodaySequence.
        /// </summary>
        private TodayWorker mTodayWorker;

        public delegate void TodayConfigurationWindowReOrderComplete();

        /// <summary>
        /// Initialized with an empty delegate, so raising it in the confirm handler needs no null
        /// check when nobody has subscribed.
        /// </summary>
        public event TodayConfigurationWindowReOrderComplete TodayConfigurationWindowReOrderCompleteDelegate = delegate { };

        /// <summary>
        /// Holds MobileMenu items in display order. It is the list's ItemsSource, so index swaps
        /// show at once, and saveTodaySequenceToLocal reads its order back.
        /// </summary>
        CompositeCollection _todayOrderListData = new CompositeCollection();


        public TodayConfigWindow()
        {
            InitializeComponent();
            mDataCtx = new TodayConfigurationWindowDataContext();
            DataContext = mDataCtx;
            _todayOrderList.ItemsSource = _todayOrderListData;        }

        private void BaseWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            initializeBaseWindow();
            DisableMaximizeButton();
            SetParentWindowCenterPosition();
            // Config strings are parsed back into enum members by name; Enum.Parse throws
            // ArgumentException when the stored text names no member.
            mDataCtx.MailBox = (TodayMailBox) Enum.Parse(typeof(TodayMailBox), ApplicationConfigData.GetConfig().GetTodayMailBox());
            mDataCtx.MailTerm = (TodayMailTerm) Enum.Parse(typeof(TodayMailTerm), ApplicationConfigData.GetConfig().GetTodayMailTerm());
            mDataCtx.MailIsRead = (TodayMailIsRead) Enum.Parse(typeof(TodayMailIsRead), ApplicationConfigData.GetConfig().GetTodayMailIsRead());
            mDataCtx.AutoRefresh = ApplicationConfigData.GetConfig().IsTodayAutoRefresh();
            // Period items are looked up by their XAML name, "m" followed by the stored period, so
            // a stored 5 selects the element named m5.
            PeriodTime.SelectedItem = PeriodTime.FindName("m" + ApplicationConfigData.GetConfig().GetTodayAutoRefreshPeriod());
            setOrderedTodaySequence();
        }

        public void setOrderedTodaySequence()
        {
            // The order is read and saved under the current company id, so each company keeps its
            // own sequence.
            string companySeq = ApplicationCommonData.data.CurruntCompany.CompanyId;
            List<string> localOrderedAppNames = ApplicationConfigData.GetConfig().GetTodaySequence(companySeq);
            mTodayWorker = new TodayWorker();
            // The list is filled only inside this handler, so it stays empty until the worker
            // replies.
            mTodayWorker.CommandComplete += delegate (CommandResultTO obj){
                CommandResultTO todayHhomeMenuCommandResultTO = obj;
                if (todayHhomeMenuCommandResultTO.code.Equals(GOExCode.SUCCESS))
                {
                    List<MobileMenu> todayMobileMenus = (List<MobileMenu>)todayHhomeMenuCommandResultTO.obj;

                    // With a saved order, items are added in two passes. First come saved names
                    // that the server still returns, in saved order; names the server no longer
                    // returns are dropped. Then come server items missing from the saved list, in
                    // server order. Example: saved [A, C, X] and server [A, B, C] give A, C, B.
                    if (localOrderedAppNames != null)
                    {
                        //기존에 저장된 gmsg에서 받아오는 app이 사라졌을 경우
                        foreach (var localName in localOrderedAppNames)
                        {
                            foreach(MobileMenu todayMobileMenu in todayMobileMenus)
                            {
                                if (localName.Equals(todayMobileMenu.appName))
                                {
                                    _todayOrderListData.Add(todayMobileMenu);
                                    break;
                                }
                            }
                        }
                        // gmsg에서 새로 받아오는 app은 저장된 순서 뒤에
                        foreach (MobileMenu todayMobileMenu in todayMobileMenus)
                        {
                            if (!localOrderedAppNames.Contains(todayMobileMenu.appName))
                                _todayOrderListData.Add(todayMobileMenu);
                        }
                    }
                    else
                    {
                        // With no saved order, the server's order is used as is.
                        Logger.writeWarn("TodayConfigWindow/setOrderedTodaySequence is not exist Local Sequence");
                        foreach (MobileMenu todayMobileMenu in todayMobileMenus)
                        {
                            _todayOrderListData.Add(todayMobileMenu);
                        }
                    }
                }
                else
                {
                    // On failure the result is shown in a message box owned by this window, and
                    // the list stays empty.
                    GOMsgBox.Show(todayHhomeMenuCommandResultTO, this);
                }
            };
            // The request starts only after the handler is attached, so the reply cannot be
            // missed.
            mTodayWorker.GetHomeMenuCommand();
        }

        /// <summary>
        /// Rebuilds the list of app names in the current on-screen order and stores it under the
        /// company id. The cast holds because only MobileMenu items are ever added.
        /// </summary>
        private void saveTodaySequenceToLocal()
        {
            List<string> _appList = new List<string>();
            foreach (var item in _todayOrderListData){
                _appList.Add(((MobileMenu)item).appName);}
            string companySeq = ApplicationCommonData.data.CurruntCompany.CompanyId;
            ApplicationConfigData.GetConfig().SetTodaySequence(companySeq, _appList);
        }

        /// <summary>
        /// Settings and order are saved before the event is raised, so listeners read the new
        /// values; the window closes last.
        /// </summary>
        private void _ConfirmButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ApplicationConfigData.GetConfig().SetTodayMailBox(mDataCtx.MailBox.ToString());
            ApplicationConfigData.GetConfig().SetTodayMailTerm(mDataCtx.MailTerm.ToString());
            ApplicationConfigData.GetConfig().SetTodayMailIsRead(mDataCtx.MailIsRead.ToString());
            ApplicationConfigData.GetConfig().SetTodayAutoRefresh(mDataCtx.AutoRefresh);
            // The stored period is the selected ComboBoxItem's Tag, while loading finds the item
            // by name.
            ApplicationConfigData.GetConfig().SetTodayAutoRefreshPeriod(((System.Windows.Controls.ComboBoxItem)PeriodTime.SelectedItem).Tag.ToString());
            saveTodaySequenceToLocal();
            TodayConfigurationWindowReOrderCompleteDelegate();
            Destroy();
        }

        private void _CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Destroy();
        }

        /// <summary>
        /// Clears the worker's completion delegate when a worker exists, empties the list, then
        /// closes the window.
        /// </summary>
        public void Destroy()
        {
            if (mTodayWorker != null)
            {
                mTodayWorker.ClearCommandCompleteDelegate();
            }

            _todayOrderListData.Clear();
            Close();

        }

        private void SequenceUp_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            // SelectedIndex is -1 when nothing is selected, so the > 0 test skips both no
            // selection and the top item.
            int positon1 = _todayOrderList.SelectedIndex;

            if (positon1 > 0)
            {
                // Swaps the item with the one above, then moves the selection with it so repeated
                // clicks keep raising it; selected index 2 swaps entries 1 and 2 and selects 1.
                object obj1 = _todayOrderListData[positon1-1];
                object obj2 = _todayOrderListData[positon1];

                object temp = obj1;
                _todayOrderListData[positon1-1] = obj2;
                _todayOrderListData[positon1] = temp;

                _todayOrderList.SelectedIndex = positon1-1;
            }
        }

        private void SequenceDown_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            int positon2 = _todayOrderList.SelectedIndex;

            // Needs a selection that is not the last entry; with 4 items, index 3 is left alone.
            if ((positon2 >= 0) && (positon2 < _todayOrderListData.Count - 1))
            {
                object obj1 = _todayOrderListData[positon2+1];
                object obj2 = _todayOrderListData[positon2];

                object temp = obj1;
                _todayOrderListData[positon2+1] = obj2;
                _todayOrderListData[positon2] = temp;

                _todayOrderList.SelectedIndex = positon2+1;
            }
        }

        /// <summary>
        /// Esc closes like cancel, discarding any edits.
        /// </summary>
        protected override void EscCloseEvent(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Destroy();
        }

        protected override void SetOnTitleLeft(System.Windows.Controls.ContentPresenter presenter)
        {
            SetTitleText(GroupOffice.Properties.Resources.TODAY_CONFIG, presenter);
        }

        /// <summary>
        /// Enables the period choice only while auto refresh is checked.
        /// </summary>
        private void _AutoContentUpdateCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (((System.Windows.Controls.CheckBox)sender).IsChecked.Value == true)
            {
                PeriodTime.IsEnabled = true;
            }
            else
            {
                PeriodTime.IsEnabled = false;
            }
        }
    }

    /// <summary>
    /// Bindable holder for the mail options and the auto-refresh flag; each setter raises
    /// OnPropertyChanged with the property's name so bound controls update.
    /// </summary>
    public class TodayConfigurationWindowDataContext : DataContextBase
    {

       
        private TodayMailBox mailBox;
        private TodayMailTerm mailTerm;
        private TodayMailIsRead mailIsRead;

        private bool autoRefresh;

        public TodayMailBox MailBox
        {
            get { return mailBox; }
            set { mailBox = value; OnPropertyChanged("MailBox"); }
        }

        public TodayMailTerm MailTerm
        {
            get { return mailTerm; }
            set { mailTerm = value; OnPropertyChanged("MailTerm"); }
        }
        public TodayMailIsRead MailIsRead
        {
            get { return mailIsRead; }
            set { mailIsRead = value; OnPropertyChanged("MailIsRead"); }
        }

        public bool AutoRefresh
        {
            get { return autoRefresh; }
            set { autoRefresh = value; OnPropertyChanged("AutoRefresh"); }
        }
    }
}
