/*
 * Bindable holder for the message text shown in the update notice window; the setter raises
 * PropertyChanged.
 */
using GroupOffice.Common;

namespace GroupOffice.Config
{
    public class UpdateAlimDataContext : DataContextBase
    {
        private string updateMessage = "";
        public string UpdateMessage
        {
            get { return updateMessage; }
            set { updateMessage = value; OnPropertyChanged("UpdateMessage"); }
        }
    }
}
