using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

using GroupOffice.Common;
using GroupOffice.Common.BaseWindow;
using GroupOffice.Common.WorkerBase;
using GroupOffice.Util;
using GroupOffice.Sound.Worker;
using GroupOffice.Main;
using GroupOffice.Mobile;
using GroupOffice.Login.Worker;
using GroupOffice.Config.Worker;
using GroupOffice.Common.Sqlite;
using Microsoft.Win32;
using GroupOffice.Properties;
using GroupOffice.Common.Control;
using System.Web.Script.Serialization;
using GroupOffice.Networkcheck;
using GroupOffice.HeadOffice;

namespace GroupOffice.Config
{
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

}
