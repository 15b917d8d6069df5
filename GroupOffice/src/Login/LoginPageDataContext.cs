/*
 * Holds the state a login page binds to: the entered user id and a list of company entries, each
 * with an id, name, domain and login mode. The setters of UserId, Companys, id and name pass their
 * property name to OnPropertyChanged from DataContextBase. domain and loginMode are plain
 * auto-properties and call nothing when set.
 */
using GroupOffice.Common;
using System.Collections.ObjectModel;

namespace GroupOffice.Login
{
    public class LoginPageDataContext : DataContextBase
    {
        private string userId;
        private ObservableCollection<CompanyDomainItem> companys;

        public string UserId
        {
            get
            {
                return userId;
            }
            set
            {
                userId = value;
                OnPropertyChanged("UserId");
            }
        }

        public ObservableCollection<CompanyDomainItem> Companys
        {
            get
            {
                // Creating the collection on first read means this getter never returns null, so
                // callers can add entries without assigning Companys first. Setting it to null is
                // undone by the next read, which returns a new empty collection.
                if (companys == null)
                {
                    companys = new ObservableCollection<CompanyDomainItem>();
                }

                return companys;
            }
            set
            {
                companys = value;
                OnPropertyChanged("Companys");
            }
        }

    }


    public class CompanyDomainItem : DataContextBase
    {

        private string idValue;
        private string nameValue;

        public string id
        {
            get
            {
                return idValue;
            }

            set
            {
                idValue = value;
                OnPropertyChanged("id");
            }

        }

        public string name
        {
            get
            {
                return nameValue;
            }

            set
            {
                nameValue = value;
                OnPropertyChanged("name");
            }

        }

        /// <summary>
        /// Unlike id and name, setting domain or loginMode does not call OnPropertyChanged.
        /// </summary>
        public string domain { get; set; }

        public string loginMode { get; set; }

    }
}
