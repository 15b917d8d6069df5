/*
 * Lets the user view and change the stored application settings and ask for a fresh member sync.
 * On Loaded the window copies each value from ApplicationConfigData into a
 * ConfigurationWindowDataContext and binds it. The controls edit only that object, so nothing
 * reaches the config until Confirm copies every value back and then adds or removes the startup
 * registration. Cancel and Escape just close, which discards any edits. The sync button runs a
 * LoginWorker command and reports success through an event and failure through GOMsgBox.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

using GroupOffice.Common;
using GroupOffice.Util;
using GroupOffice.Login.Worker;
using GroupOffice.Properties;

namespace GroupOffice.Config
{
    /// <summary>
    /// Bindable holder for the settings the window edits. Each setter stores the value and raises
    /// PropertyChanged with the property's name so bound controls refresh. The values are a working
    /// copy, filled on load and read back on confirm.
    /// </summary>
    public class ConfigurationWindowDataContext : DataContextBase
    {
        private bool autoLogin;
        private bool autoExecute;
        private bool noteMailAutoOpen;
        private bool savePass;
        private bool alimPopup;
        private bool alimSound;
        private bool mobileAlim;
        private string downloadPath = "";
        private bool awayUse;
        private bool noteMailWPFChromiumUse;
        private bool lockMessenger;
        /// <summary>
        /// Starts true, but BaseWindow_Loaded overwrites it with config.IsHardwareAccel() before
        /// binding, so the default only matters before load.
        /// </summary>
        private bool hardwareAccel = true;
        private bool alimAutoChatWindow;

        public bool AutoLogin
        {
            get { return autoLogin; }
            set { autoLogin = value; OnPropertyChanged("AutoLogin"); }
        }
        public bool AutoExecute
        {
            get { return autoExecute; }
            set { autoExecute = value; OnPropertyChanged("AutoExecute"); }
        }
        public bool NoteMailAutoOpen
        {
            get { return noteMailAutoOpen; }
            set { noteMailAutoOpen = value; OnPropertyChanged("NoteMailAutoOpen"); }
        }
        public bool SavePass
        {
            get { return savePass; }
            set { savePass = value; OnPropertyChanged("SavePass"); }
        }
        public bool AlimPopup
        {
            get { return alimPopup; }
            set { alimPopup = value; OnPropertyChanged("AlimPopup"); }
        }
        public bool AlimSound
        {
            get { return alimSound; }
            set { alimSound = value; OnPropertyChanged("AlimSound"); }
        }
        public bool MobileAlim
        {
            get { return mobileAlim; }
            set { mobileAlim = value; OnPropertyChanged("MobileAlim"); }
        }
        public string DownloadPath
        {
            get { return downloadPath; }
            set { downloadPath = value; OnPropertyChanged("DownloadPath"); }
        }
       
        public bool AwayUse { get => awayUse; set { awayUse = value; OnPropertyChanged("AwayUse"); } }

        public bool NoteMailWPFChromiumUse { get => noteMailWPFChromiumUse; set { noteMailWPFChromiumUse = value; OnPropertyChanged("NoteMailWPFChromiumUse");  } }
        public bool LockMessenger
        {
            get { return lockMessenger; }
            set { lockMessenger = value; OnPropertyChanged("LockMessenger"); }
        }

        public bool AlimAutoChatWindow
        {
            get { return alimAutoChatWindow; }
            set { alimAutoChatWindow = value; OnPropertyChanged("AlimAutoChatWindow"); }
        }

        public bool HardwareAccel { get => hardwareAccel; set { hardwareAccel = value; OnPropertyChanged("HardwareAccel"); } }
    }

    /// <summary>
    /// 환경 설정: 자동 로그인/실행, 알림, 잠금, 다운로드 폴더, 조직도 다시 받기
    /// </summary>
    public partial class ConfigurationWindow : Common.BaseWindow.BaseWindow
    {
        /// <summary>
        /// Raised only after a successful member sync. Because it starts as an empty delegate,
        /// invoking it needs no null check even when nothing is subscribed.
        /// </summary>
        public event System.Action ConfigurationWindowMemberSyncTaskCompleteDelegate = delegate { };

        /// <summary>
        /// Working copy of the settings for the life of the window; edits made before Confirm live
        /// only here.
        /// </summary>
        private ConfigurationWindowDataContext mDataContext = new ConfigurationWindowDataContext();

        public ConfigurationWindow()
        {
            InitializeComponent();
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            initializeBaseWindow();
            DisableMaximizeButton();
            SetParentWindowCenterPosition();
            Icon = ImageUtil.IconToBitmapFram(Properties.Resources.icon32, 0);

            // Every setting is loaded before DataContext is assigned, so the first binding pass
            // already shows stored values rather than the data context's defaults.
            ApplicationConfigData config = ApplicationConfigData.GetConfig();
            mDataContext.AutoLogin = config.GetAutoLoginFlag();
            mDataContext.AutoExecute = config.GetAutoExecuteFlag();
            mDataContext.NoteMailAutoOpen = config.GetNoteMailAutoOpenFlag();
            mDataContext.SavePass = config.GetSavePass();
            mDataContext.AlimPopup = config.GetAlimPopupFlag();
            mDataContext.AlimSound = config.GetAlimSoundFlag();
            mDataContext.AlimAutoChatWindow = config.GetAutoChatWindowFlag();
            mDataContext.MobileAlim = config.GetMobileAlimFlag();
            mDataContext.DownloadPath = config.GetDownloadPath();
            mDataContext.AwayUse = config.GetAwayUseFlag();
            mDataContext.LockMessenger = config.GetLockMessengerFlag();
            mDataContext.NoteMailWPFChromiumUse = config.GetNoteMailWPFChromiumUse();
            mDataContext.HardwareAccel = config.IsHardwareAccel();
            DataContext = mDataContext;

            // 프로필 표시 항목 설정은 서버의 프로필 공개 정책(로그인 때 받음)이 허용할 때만
            _ProfileVisible.Visibility = ApplicationCommonData.data.GroupCompany.GetCompanyInfo(ApplicationCommonData.data.CurruntCompany.CompanyId).profileVisiblePolicy.allowed ? Visibility.Visible : Visibility.Collapsed;
        }

        protected override void SetOnTitleLeft(ContentPresenter presenter)
        {
            SetTitleText("환경 설정", presenter);
        }

        protected override void EscCloseEvent(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Copies each edited value back through the config setters, the same set that
        /// BaseWindow_Loaded read. It then matches the startup registration to AutoExecute: true
        /// adds it and false removes it, and this runs on every confirm even if the flag did not
        /// change.
        /// </summary>
        private void _Confirm_Click(object sender, RoutedEventArgs e)
        {
            ApplicationConfigData config = ApplicationConfigData.GetConfig();
            config.SetAutoLoginFlag(mDataContext.AutoLogin);
            config.SetAutoExecuteFlag(mDataContext.AutoExecute);
            config.SetNoteMailAutoOpenFlag(mDataContext.NoteMailAutoOpen);
            config.SetSavePass(mDataContext.SavePass);
            config.SetAlimPopupFlag(mDataContext.AlimPopup);
            config.SetAlimSoundFlag(mDataContext.AlimSound);
            config.SetAlimAutoChatWindowFlag(mDataContext.AlimAutoChatWindow);
            config.SetMobileAlimFlag(mDataContext.MobileAlim);
            config.SetDownloadPath(mDataContext.DownloadPath);
            config.SetAwayUseFlag(mDataContext.AwayUse);
            config.SetLockMessengerFlag(mDataContext.LockMessenger);
            config.SetNoteMailWPFChromiumUse(mDataContext.NoteMailWPFChromiumUse);
            config.SetHardwareAccel(mDataContext.HardwareAccel);
            if (mDataContext.AutoExecute)
            {
                ControlUtil.AddStartUpRegist();
            }
            else
            {
                ControlUtil.RemoveStartUpRegist();
            }
            Close();
        }

        private void _Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opens the folder picker seeded with the current download path. Only an OK result
        /// replaces the path, so cancelling keeps the previous value. The new path goes to the
        /// config only when Confirm is clicked.
        /// </summary>
        private void _DownloadPath_Click(object sender, RoutedEventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = mDataContext.DownloadPath;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    mDataContext.DownloadPath = dialog.SelectedPath;
                }
            }
        }

        // 조직도에 보일 프로필 항목
        private void _ProfileVisible_Click(object sender, RoutedEventArgs e)
        {
            // Shown modally with this window as Owner, so it stays above the settings window and
            // blocks it until closed.
            ProfileVisibleConfigWindow window = new ProfileVisibleConfigWindow();
            window.Owner = this;
            window.ShowDialog();
        }

        // 조직도 다시 받기
        private void _MemberSync_Click(object sender, RoutedEventArgs e)
        {
            // Disabled while the sync runs so it cannot be started twice. The completion handler
            // turns it back on whether the result succeeded or failed.
            _MemberSync.IsEnabled = false;
            LoginWorker worker = new LoginWorker();
            worker.CommandComplete += (CommandResultTO obj) =>
            {
                _MemberSync.IsEnabled = true;
                // Only GOExCode.SUCCESS counts as success. Any other code is shown in a message
                // box owned by this window as "[code]message".
                if (obj.code.Equals(GOExCode.SUCCESS))
                {
                    ConfigurationWindowMemberSyncTaskCompleteDelegate();
                }
                else
                {
                    GOMsgBox.Show(obj, this);
                }
            };
            // The completion handler is attached before the command starts, so a completion
            // reported during this call is still handled.
            worker.MemberSyncCommand();
        }
    }
}
