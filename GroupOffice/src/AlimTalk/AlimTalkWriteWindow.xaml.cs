/*
 * Code-behind for a dialog that composes a broadcast message and sends it either to a whole
 * company or to a chosen set of circles (departments or people). Callers may seed circles through
 * AddCircleFromModel before the window loads. Seeding marks the window as opened from a profile
 * and fixes the target company, and the Loaded handler then binds the seeded circle list and
 * places the window beside the parent rather than centered on it. When more than one integrated
 * company exists, a combo box picks the company, and its selected Tag supplies both the company id
 * for the circle picker and the sender's user id. Sending validates the input, asks for
 * confirmation and shows a loading layer; on success it closes the window and asks the talk list
 * to reload.
 */
using System.Windows;
using GroupOffice.Common.BaseWindow;
using System.Windows.Controls;
using GroupOffice.Util;
using GroupOffice.Properties;
using GroupOffice.Config;
using GroupOffice.Common;
using GroupOffice.Organization;
using GroupOffice.Organization.Model;
using GroupOffice.AlimTalk.Worker;
using System.Collections.Generic;

namespace GroupOffice.AlimTalk
{
    /// <summary>
    /// AlimTalkWriteWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AlimTalkWriteWindow : BaseWindow {
        /// <summary>
        /// Company whose circles may be targeted; starts as the current company and is replaced by
        /// seeded circles or by the combo selection.
        /// </summary>
        private string targetCompanyId;
        /// <summary>
        /// Set by AddCircleFromModel and read only in BaseWindow_Loaded to choose side or center
        /// placement, so seeding must happen before the window loads to take effect.
        /// </summary>
        private bool fromProfile = false;
        /// <summary>
        /// Created lazily, either by seeding or by the first confirmed circle picker; it stays null
        /// until then, which the Loaded, validation and picker code check for.
        /// </summary>
        private CircleCollectionManager mCircleCollectionManager;
        public AlimTalkWriteWindow(BaseWindow parent){
            InitializeComponent();
            this.targetCompanyId = ApplicationCommonData.data.CurruntCompany.CompanyId;
            this.mParentWindow = parent;
        }

        protected override void SetOnTitleLeft(ContentPresenter presenter) {
            this.SetTitleText(Properties.Resources.PUBSUB_TALK, presenter);
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e) {
            this.initializeBaseWindow();
            this.DisableMaximizeButton();

            if (fromProfile) {
                this.SetParentWindowSidePosition();
            } else {
                this.SetParentWindowCenterPosition();
            }
            this.Icon = ImageUtil.IconToBitmapFram(Properties.Resources.icon32);
            // Circle targeting is the option checked on every load.
            this._TargetCircleOption.IsChecked = true;
            this.InitTargetCompanies();
            // Only circles seeded before loading can exist here; Items is cleared first because
            // WPF does not allow setting ItemsSource while Items holds entries.
            if (this.mCircleCollectionManager != null) {
                this._TargetCircleListBox.Items.Clear();
                this._TargetCircleListBox.ItemsSource = this.mCircleCollectionManager.GetItemsSource();
            }
        }
        private void InitTargetCompanies() {
            // The combo is shown only when there is more than one integrated company; companies
            // without a login id or without messenger access are left out, and the entry matching
            // targetCompanyId is preselected.
            if (ApplicationCommonData.data.GroupCompany.GetIntegrateCompaniesCount() > 1) {

                this._CompaniesCombo.Visibility = Visibility.Visible;
                this._CompaniesCombo.Items.Clear();
                CompanyInfo _companyInfo;
                ComboBoxItem _cbi;
                foreach (System.Collections.DictionaryEntry entry in ApplicationCommonData.data.GroupCompany.GetCompaniesHashtable()) {
                    _companyInfo = (CompanyInfo)entry.Value;
                    if (_companyInfo.UserLoginId.isNotEmpty() && _companyInfo.UserPcMessengerAccessible) {

                        _cbi = new ComboBoxItem();
                        _cbi.Content = _companyInfo.CompanyName;
                        _cbi.Tag = _companyInfo.CompanyId;
                        this._CompaniesCombo.Items.Add(_cbi);

                        // Selecting here can raise SelectionChanged while the combo is still being
                        // filled; that handler only acts once the item count equals the integrated
                        // company count.
                        if (_companyInfo.CompanyId.strEqual(targetCompanyId)) {
                            this._CompaniesCombo.SelectedItem = _cbi;
                        }
                    }
                }
            } else {
                this._CompaniesCombo.Visibility = Visibility.Hidden;
            }
        }

        private void SendButton_Click(object sender, RoutedEventArgs e) {
            if (!this.ValidateCheckSendMessage()) {
                return;
            }

            // Only a Yes answer sends: the company option sends the raw text, and otherwise the
            // circle list is sent.
            if (GOMsgBox.Show(Properties.Resources.LAB_ALIM, Properties.Resources.PUBSUB_SEND_CONFIRM_MSG, MsgBoxButtonType.YESNO, this).Value) {

                if ((bool)this._TargetCompanyOption.IsChecked) {
                    this.sendPubsubCompany(this._MessageBox.Text);
                } else {
                    SendPubsubCircle();
                }
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Circle mode needs at least one circle, and both modes need non-empty text; text made
        /// only of whitespace still passes.
        /// </summary>
        private bool ValidateCheckSendMessage() {
            if ((bool)this._TargetCircleOption.IsChecked) {
                if (this.mCircleCollectionManager == null || this.mCircleCollectionManager.GetItemsSource().Count == 0) {
                    GOMsgBox.Show(Properties.Resources.PUBSUB_ALERT_TARGET_EMPTY, this);
                    return false;
                }
            }
            if (this._MessageBox.Text == null || this._MessageBox.Text.Equals("")) {
                GOMsgBox.Show(Properties.Resources.PUBSUB_ALERT_MESSAGE_EMPTY, this);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The completion handler is attached before the command is issued. On success the window
        /// closes and the talk list reloads; a bad request naming an unavailable member gets its
        /// own message, other failures show the result, and every failure is logged.
        /// </summary>
        private void SendPubsubCircle() {
            AlimTalkWorker worker = new AlimTalkWorker();
            worker.CommandComplete += ((CommandResultTO obj) => {
                this._LoadingLayer.Visibility = Visibility.Hidden;
                if (obj.code.Equals(GOExCode.SUCCESS)) {
                    GOMsgBox.Show(Properties.Resources.PUBSUB_ALERT_SUCCESS, this);
                    this.Close();
                    AlimTalkEventHandler.Instance().ReloadTalkList();
                    return;
                } else if (obj.code.Equals(GOExCode.ERR_S_BAD_REQUEST) && obj.name.Equals(GOExCode.EXP_NAME_UNAVAILABLE_MEMBER)) {
                    GOMsgBox.Show(Properties.Resources.PUBSUB_TARGET_CIRCLE + " " + Properties.Resources.LAB_NO_SELECTED_MEMBER, this);
                } else {
                    GOMsgBox.Show(obj);
                }
                Logger.writeError(new string[] { "sendPubsubCompany code=" + obj.code + ", name=" + obj.name + ", message=" + obj.message });
            });
            // The loading layer is shown after the command is issued and is hidden again by the
            // completion handler.
            worker.SendPubsubCircleCommand(GetUserSeq(), this._MessageBox.Text, mCircleCollectionManager.GetConvertCircleData());
            this._LoadingLayer.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same flow as SendPubsubCircle, but it sends no circle list and has a single error path
        /// that shows the result.
        /// </summary>
        private void sendPubsubCompany(string message) {
            AlimTalkWorker worker = new AlimTalkWorker();
            worker.CommandComplete += ((CommandResultTO obj) => {
                this._LoadingLayer.Visibility = Visibility.Hidden;
                if (obj.code.Equals(GOExCode.SUCCESS)) {
                    GOMsgBox.Show(Properties.Resources.PUBSUB_ALERT_SUCCESS, this);
                    this.Close();
                    AlimTalkEventHandler.Instance().ReloadTalkList();
                    return;
                }
                GOMsgBox.Show(obj);
                Logger.writeError(new string[] { "sendPubsubCompany code=" + obj.code + ", name=" + obj.name + ", message=" + obj.message });
            });
            worker.SendPubsubCompanyCommand(GetUserSeq(), message);
            this._LoadingLayer.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// With several companies the sender is the user's id in the company selected in the combo,
        /// looked up by that item's Tag; with one company it is the signed-in user's id.
        /// </summary>
        private string GetUserSeq() {
            if (ApplicationCommonData.data.GroupCompany.GetIntegrateCompaniesCount() > 1) {
                return ApplicationCommonData.data.GroupCompany.GetCompanyInfo(((ComboBoxItem)this._CompaniesCombo.SelectedItem).Tag.ToString()).UserId;
            } else {
                return ApplicationCommonData.data.My.UserId;
            }
        }

        /// <summary>
        /// Seeds a department as a circle and retargets the window to that department's company;
        /// isSubInclude is passed through to the manager unchanged.
        /// </summary>
        public void AddCircleFromModel(OrgaDepartmentViewModel item, bool isSubInclude) {
            this.fromProfile = true;
            if (this.mCircleCollectionManager == null) {
                this.mCircleCollectionManager = new CircleCollectionManager();
            }
            this.targetCompanyId = item.CompanyId;
            this.mCircleCollectionManager.AddCircleFromModel(item, isSubInclude);
        }
        /// <summary>
        /// Adds each person until one belongs to a different company than the first. People before
        /// the mismatch stay added, and targetCompanyId changes only when all share one company,
        /// which the return value reports. For example, with people in companies A, A, B, two are
        /// added, the loop stops at B, false is returned and the target is unchanged.
        /// </summary>
        public bool AddCircleFromModel(List<OrgaPersonViewModel> items) {
            this.fromProfile = true;
            if (this.mCircleCollectionManager == null) {
                this.mCircleCollectionManager = new CircleCollectionManager();
            }
            bool isSameCompany = true;
            string targetCompany = string.Empty;
            foreach (OrgaPersonViewModel item in items) {
                if (targetCompany == string.Empty) {
                    targetCompany = item.UserInfo.CompanyId;
                } else if (!targetCompany.Equals(item.UserInfo.CompanyId)) {
                    isSameCompany = false;
                    break;
                }
                this.mCircleCollectionManager.AddCircleFromModel(item);
            }
            if (isSameCompany) {
                this.targetCompanyId = targetCompany;
            }

            return isSameCompany;
        }

        /// <summary>
        /// Mirrors GetUserSeq: it returns the selected combo item's Tag when several companies
        /// exist, and otherwise the current company id.
        /// </summary>
        private string GetCompanyId() {
            if (ApplicationCommonData.data.GroupCompany.GetIntegrateCompaniesCount() > 1) {
                return ((ComboBoxItem)this._CompaniesCombo.SelectedItem).Tag.ToString();
            } else {
                return ApplicationCommonData.data.CurruntCompany.CompanyId;
            }
        }

        /// <summary>
        /// The picker receives the existing circles, if any, and the company to browse. Only a
        /// confirmed dialog changes anything: the first use binds a new manager to the list box,
        /// and later uses replace the existing manager's items.
        /// </summary>
        private void TargetAddButton_Click(object sender, RoutedEventArgs e) {
            CircleWindow circleWindow;
            if (this.mCircleCollectionManager != null) {
                circleWindow = new CircleWindow(this, this.mCircleCollectionManager.GetItemsSource(), GetCompanyId());
            } else {
                circleWindow = new CircleWindow(this, GetCompanyId());
            }

            if ((bool)circleWindow.ShowDialog()) {
                if (this.mCircleCollectionManager == null) {
                    this.mCircleCollectionManager = new CircleCollectionManager(circleWindow.exportTargetingCircle());
                    this._TargetCircleListBox.Items.Clear();
                    this._TargetCircleListBox.ItemsSource = this.mCircleCollectionManager.GetItemsSource();
                } else {
                    this.mCircleCollectionManager.SetItemsSource(circleWindow.exportTargetingCircle());
                }
            }
        }

        /// <summary>
        /// The delete button's Tag identifies which circle the manager removes.
        /// </summary>
        private void CircleItemDel_Click(object sender, RoutedEventArgs e) {
            this.mCircleCollectionManager.RemoveCircle(((Button)sender).Tag);
        }

        /// <summary>
        /// Shared handler for both target radio buttons; company mode hides the circle list and its
        /// add button, and circle mode shows them.
        /// </summary>
        private void TargetOption_Checked(object sender, RoutedEventArgs e) {
            if ((bool)this._TargetCompanyOption.IsChecked) {
                this._TargetAddButton.Visibility = Visibility.Hidden;
                this._TargetCircleListBox.Visibility = Visibility.Hidden;
            } else if ((bool)this._TargetCircleOption.IsChecked) {
                this._TargetAddButton.Visibility = Visibility.Visible;
                this._TargetCircleListBox.Visibility = Visibility.Visible;
            }
        }

        private void _CompaniesCombo_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            /**
             * 이상한 현상으로 콤보박스가 SelectionChanged 될 때 
             * _CompaniesCombo_SelectionChanged가 두번 호출되어 var cbi = e.AddedItems[0] as ComboBoxItem;
             * 코드가 오류가 발생하게 되어 임의로 처리함 
             */
            System.Console.WriteLine("_CompaniesCombo_SelectionChanged sender=" + sender);
            // Calls are handled only when the combo's item count equals the integrated company
            // count, which skips calls made while InitTargetCompanies is still adding items.
            if (sender.GetType() == typeof(ComboBox)) {
                if (((ComboBox)sender).Items.Count != ApplicationCommonData.data.GroupCompany.GetIntegrateCompaniesCount()) {
                    return;
                }
            }


            // Switching to a different company clears the chosen circles, because they belong to
            // the previous company; the new id is stored afterwards in either case.
            if (this.mCircleCollectionManager != null) {
                if (!this.targetCompanyId.Equals(((ComboBoxItem)((ComboBox)sender).SelectedItem).Tag.ToString())) {
                    this.mCircleCollectionManager.GetItemsSource().Clear();
                }
            }
            this.targetCompanyId = ((ComboBoxItem)((ComboBox)sender).SelectedItem).Tag.ToString();
        }
    }
}
