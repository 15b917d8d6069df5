/*
 * Bindable holder with a Password property that raises PropertyChanged; the unlock dialog uses it
 * as its DataContext.
 */
using GroupOffice.Common;

namespace GroupOffice.Config
{
    public class UnlockConfirmWindowDataContext : DataContextBase
    {
        private string password = "";
        public string Password
        {
            get { return password; }
            set { password = value; OnPropertyChanged("Password"); }
        }
    }
}
