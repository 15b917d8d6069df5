/*
 * Holds the version text shown by the version window and raises a change notice named "Version"
 * each time it is set.
 */
using GroupOffice.Common;

namespace GroupOffice.Config
{
    // 버전창 데이터 바인딩 CLASS
    public class VersionWindowDataContext : DataContextBase
    {
        private string version = "";
        public string Version
        {
            get { return this.version; }
            set
            {
                this.version = value;
                OnPropertyChanged("Version");
            }
        }

        public VersionWindowDataContext()
        {

        }
    }
}
