/*
 * Runs the login screen, from saved settings to the main page. On the first load in the process it
 * tries SSO or auto login once. Login first runs the login-config/version step, may show the
 * update notice, and then LoginToServer starts the real login on a fresh LoginWorker. That worker
 * reports progress to LoginStatus and its result to LoginComplete, which saves the account and
 * opens the main page, or branches to the OTP panel, the certificate check or the
 * certificate-install redirect. The OTP and certificate steps start further workers that report
 * back through the same handlers. DelayLogin repeats the login with the saved account after a
 * disconnect.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Config;
using GroupOffice.Login.TransObject;
using GroupOffice.Login.Worker;
using GroupOffice.Main;
using GroupOffice.Notice.TransObject;
using GroupOffice.Util;

namespace GroupOffice.Login
{
    /// <summary>
    /// 로그인: 버전 확인(업데이트), 로그인 설정, 아이디/비밀번호, OTP, SSO, 인증서, 자동 로그인, 연결이 끊긴 뒤 다시 로그인
    /// </summary>
    public partial class LoginPage : Page
    {
        /// <summary>
        /// This is the number of seconds handed to delayLoginCommand; the worker reports the
        /// countdown as int statuses, which LoginStatus shows.
        /// </summary>
        private const int RELOGIN_DELAY_SEC = 10;

        // 자동 로그인은 프로그램 시작 때 한 번
        private static bool isAutoLoginTried = false;

        private MainWindow mMainWindow;
        private LoginPageDataContext mDataContext = new LoginPageDataContext();
        /// <summary>
        /// This field holds the worker from the latest NewLoginWorker call and is replaced at every
        /// login step (login, OTP, certificate, delayed login).
        /// </summary>
        private LoginWorker mLoginWorker;
        /// <summary>
        /// The id is captured when a login begins, and the OTP, certificate and save steps reuse
        /// it, so editing the id box partway through changes none of them.
        /// </summary>
        private string mLoginId;

        public LoginPage(MainWindow mainWindow)
        {
            mMainWindow = mainWindow;
            InitializeComponent();
            DataContext = mDataContext;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ApplicationConfigData config = ApplicationConfigData.GetConfig();
            // ShowDialog blocks, so when no host is configured the host dialog closes before the
            // saved id and password are filled in below.
            if (StringUtil.isEmpty(config.GetHost()))
            {
                ShowHostConfig();
            }

            mDataContext.UserId = config.GetUserID();
            _AutoLogin.IsChecked = config.GetAutoLoginFlag();
            // The password box is filled only when saving the password or auto login is enabled;
            // the auto-login check below depends on it being non-empty.
            if (config.GetSavePass() || config.GetAutoLoginFlag())
            {
                _Password.Password = config.GetPassword();
            }

            if (!isAutoLoginTried)
            {
                // The static flag is set before trying, so loading the page again in the same
                // process, for example after a logout, never repeats SSO or auto login; the SSO
                // policy takes precedence over auto login.
                isAutoLoginTried = true;
                if (ApplicationCommonData.data.functionPolicy.UseSSOLogin)
                {
                    Login(true);
                }
                else if (config.GetAutoLoginFlag() && StringUtil.isNotEmpty(_Password.Password))
                {
                    Login(false);
                }
            }
        }

        private void _Login_Click(object sender, RoutedEventArgs e)
        {
            Login(false);
        }

        private void Input_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Login(false);
            }
        }

        private void _HostConfig_Click(object sender, RoutedEventArgs e)
        {
            ShowHostConfig();
        }

        private void ShowHostConfig()
        {
            HostConfig hostConfig = new HostConfig();
            hostConfig.Owner = mMainWindow;
            hostConfig.ShowDialog();
        }

        /// <summary>
        /// While a login is in progress, the id box, password box and button are disabled, so these
        /// controls cannot start a second login.
        /// </summary>
        private void SetLoginProgress(bool isProgress, string message)
        {
            _UserId.IsEnabled = !isProgress;
            _Password.IsEnabled = !isProgress;
            _Login.IsEnabled = !isProgress;
            _Progress.Text = message;
        }

        // 버전 확인과 로그인 설정(http/https)을 먼저 받고 로그인
        private void Login(bool isSSO)
        {
            // SSO skips the input check; SecurePassword.Length tests for an empty password without
            // reading its plain text.
            if (!isSSO && (StringUtil.isEmpty(mDataContext.UserId) || _Password.SecurePassword.Length == 0))
            {
                GOMsgBox.Show("아이디와 비밀번호를 입력하세요.", mMainWindow);
                return;
            }
            mLoginId = mDataContext.UserId;
            SetLoginProgress(true, string.Empty);

            LoginWorker worker = new LoginWorker();
            worker.CommandComplete += (CommandResultTO obj) =>
            {
                // When ProcessUpdate returns false (a non-urgent update was deferred), control
                // falls through to LoginToServer just as on SUCCESS; any other non-success code
                // re-enables the inputs and shows the error.
                if (obj.code.Equals(GOExCode.ERR_C_UPDATE_REQ))
                {
                    if (ProcessUpdate((VersionTO)obj.obj))
                    {
                        return;
                    }
                }
                else if (!obj.code.Equals(GOExCode.SUCCESS))
                {
                    SetLoginProgress(false, string.Empty);
                    GOMsgBox.Show(obj, mMainWindow);
                    return;
                }
                LoginToServer(isSSO);
            };
            worker.GetLoginConfigCommand();
        }

        // 업데이트 안내: 업데이트하면 GOUpdate 실행, 긴급 업데이트를 미루면 로그인하지 않음 (true: 로그인하지 않음)
        private bool ProcessUpdate(VersionTO vto)
        {
            UpdateAlimWindow alim = new UpdateAlimWindow(vto.data.updateMessage);
            alim.Owner = mMainWindow;
            // A true dialog result means the user chose to update: the fields are joined with "|"
            // in the order importance|version|linkUrl|deviceType|server context and quoted as one
            // argument, and login stops.
            if (alim.ShowDialog() == true)
            {
                string param = vto.data.importance + "|" + vto.data.version + "|" + vto.data.linkUrl + "|" + vto.data.deviceType + "|" + UrlManager.GetServerContext();
                mMainWindow.ProcessUpdate("\"" + param + "\"");
                return true;
            }
            // A deferred urgent update re-enables the inputs and stops the login; other importance
            // levels continue to log in.
            if (VersionTO.IMPORTANT_URGENT.Equals(vto.data.importance))
            {
                SetLoginProgress(false, string.Empty);
                return true;
            }
            return false;
        }

        private LoginReqTO MakeLoginReqTO(string loginId)
        {
            // The request carries the id, saved company and login locale; the password is passed
            // to the worker separately as a SecureString.
            LoginReqTO lrto = new LoginReqTO();
            lrto.username = loginId;
            lrto.companyId = ApplicationConfigData.GetConfig().GetCompanyId();
            lrto.locale = LocaleUtil.GetLocaleStringToLogin();
            return lrto;
        }

        private LoginWorker NewLoginWorker()
        {
            // Each step gets a new worker with LoginStatus and LoginComplete attached, so results
            // from every step arrive at the same two handlers.
            mLoginWorker = new LoginWorker();
            mLoginWorker.CommandStatus += LoginStatus;
            mLoginWorker.CommandComplete += LoginComplete;
            return mLoginWorker;
        }

        private void LoginToServer(bool isSSO)
        {
            if (isSSO)
            {
                NewLoginWorker().ssoLoginCommand();
            }
            else
            {
                // SecureString.Copy gives the worker its own copy, and the PasswordBox keeps its
                // own instance.
                NewLoginWorker().loginCommand(MakeLoginReqTO(mLoginId), _Password.SecurePassword.Copy());
            }
        }

        // 연결이 끊긴 뒤 (MainWindowStatusManager.SetLogoutUI): 저장된 계정으로 잠시 뒤 다시 로그인
        public void DelayLogin()
        {
            // The id and password are loaded from config into the fields, so SaveLoginInfo writes
            // the same values back after a successful re-login.
            mDataContext.UserId = ApplicationConfigData.GetConfig().GetUserID();
            _Password.Password = ApplicationConfigData.GetConfig().GetPassword();
            mLoginId = mDataContext.UserId;
            SetLoginProgress(true, string.Empty);
            NewLoginWorker().delayLoginCommand(MakeLoginReqTO(mLoginId), _Password.SecurePassword.Copy(), RELOGIN_DELAY_SEC);
        }

        // 진행 상태: 문구(LAB_LOGIN_SYNC, LAB_LOGIN_XMPP_CONNETING) 또는 다시 로그인까지 남은 초
        private void LoginStatus(object status)
        {
            // An int status is the number of seconds left before the re-login; any other status is
            // shown as text, and a non-string value clears the text.
            if (status is int)
            {
                _Progress.Text = status + "초 후 다시 로그인합니다.";
            }
            else
            {
                _Progress.Text = status as string;
            }
        }

        private void LoginComplete(CommandResultTO obj)
        {
            if (obj.code.Equals(GOExCode.SUCCESS))
            {
                // The account is saved before the UI switches; obj.obj is read with "as", so a
                // reply that is not a MyNewsTO reaches moveMainPage as null.
                SaveLoginInfo();
                mMainWindow.SetLoginUI();
                mMainWindow.moveMainPage(obj.obj as MyNewsTO);
            }
            else if (obj.code.Equals(GOExCode.ERR_C_OTP))
            {
                // The inputs are enabled again and the OTP panel is shown; _OtpConfirm_Click
                // continues the login with the same mLoginId.
                SetLoginProgress(false, string.Empty);
                _OtpPanel.Visibility = Visibility.Visible;
                _Otp.Focus();
            }
            else if (obj.code.Equals(GOExCode.ERR_C_CERT))
            {
                // The inputs stay disabled while the certificate check runs.
                CheckCert();
            }
            else if (obj.code.Equals(GOExCode.ERR_C_CERT_REDIRECT))
            {
                SetLoginProgress(false, string.Empty);
                GOMsgBox.Show(obj.message, mMainWindow);
                // The message is shown first, then the installation URL from the LoginTO reply is
                // opened with the shell.
                Process.Start(((LoginTO)obj.obj).data.certInstUrl);
            }
            else
            {
                SetLoginProgress(false, string.Empty);
                // A cancelled worker only re-enables the inputs; every other failure code is shown
                // in a message box.
                if (!obj.code.Equals(GOExCode.ERR_C_WORK_CANCEL))
                {
                    GOMsgBox.Show(obj, mMainWindow);
                }
            }
        }

        // 아이디와 비밀번호(Crypt)를 저장: 잠금 해제, 다시 로그인, 로그 메일이 읽는다
        private void SaveLoginInfo()
        {
            ApplicationConfigData config = ApplicationConfigData.GetConfig();
            // Under the SSO policy the id and password are not stored; the auto-login flag and the
            // current company are always saved.
            if (!ApplicationCommonData.data.functionPolicy.UseSSOLogin)
            {
                config.SetUserID(mLoginId);
                config.SetPassword(_Password.Password);
            }
            config.SetAutoLoginFlag(_AutoLogin.IsChecked == true);
            config.SetCompanyId(ApplicationCommonData.data.CurruntCompany.CompanyId);
            config.SetCompanyName(ApplicationCommonData.data.CurruntCompany.CompanyName);
        }

        private void _OtpConfirm_Click(object sender, RoutedEventArgs e)
        {
            // The OTP code is sent together with a new login request for the captured id; the
            // panel is hidden and the inputs are disabled until LoginComplete runs.
            OTPLoginReqTO otprto = new OTPLoginReqTO();
            otprto.userOtp = _Otp.Text;
            _OtpPanel.Visibility = Visibility.Collapsed;
            SetLoginProgress(true, string.Empty);
            NewLoginWorker().otpLoginCommand(otprto, MakeLoginReqTO(mLoginId));
        }

        // 인증서 로그인: SecuCertToolGate 가 출력한 서명 인증서의 일련번호와 DN 을 서버에 확인
        private void CheckCert()
        {
            string output;
            try
            {
                // The helper runs from the application folder without a window; stdout is read to
                // the end before WaitForExit, so a full output pipe cannot block both processes.
                ProcessStartInfo startInfo = new ProcessStartInfo(FileUtil.GetApplicationPath() + "\\SecuCertToolGate.exe");
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;
                startInfo.CreateNoWindow = true;
                using (Process process = Process.Start(startInfo))
                {
                    output = process.StandardOutput.ReadToEnd().Trim();
                    process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                // A failed start is turned into the same "exception:" prefix the check below
                // tests, so both kinds of failure lead to the missing-certificate message.
                output = "exception:" + ex.Message;
            }
            Logger.writeInfo("LoginPage/CheckCert ", output);

            if (output.StartsWith("exception:"))
            {
                SetLoginProgress(false, string.Empty);
                GOMsgBox.Show(Properties.Resources.MSG_CERT_MISS, mMainWindow);
                return;
            }

            // The trimmed output must be a JSON object with string keys "sn" and "dn"; both are
            // read by indexer, so each key must be present.
            Dictionary<string, string> cert = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(output);
            CheckCertReqTO certrto = new CheckCertReqTO();
            certrto.signCertSn = cert["sn"];
            certrto.signCertDn = cert["dn"];
            // 인증서 확인 뒤 XMPP 로그인은 저장된 아이디로 한다
            ApplicationConfigData.GetConfig().SetUserID(mLoginId);
            // The result comes back through LoginComplete on the new worker, like the other login
            // steps.
            NewLoginWorker().CheckCertCommand(certrto);
        }
    }
}
