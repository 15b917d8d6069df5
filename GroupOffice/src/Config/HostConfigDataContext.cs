/*
 * Bindable holder for the host text shown in the host configuration dialog; setting it raises
 * PropertyChanged.
 */
using GroupOffice.Common;

namespace GroupOffice.Config
{
    public class HostConfigDataContext : DataContextBase
    {
        private string hostName = "";
        public string HostName
        {
            get { return hostName; }
            set { hostName = value; OnPropertyChanged("HostName"); }
        }
    }
}
