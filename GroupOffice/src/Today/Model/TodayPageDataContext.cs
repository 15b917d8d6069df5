/*
 * Holds the last-update text shown on the Today page. Setting it raises a change notification
 * named LastUpdateTime so bound controls refresh.
 */
using GroupOffice.Common;

namespace GroupOffice.Today.Model
{
    public class TodayPageDataContext : DataContextBase
    {
        private string lastUpdateTime = "";

        public string LastUpdateTime
        {
            get
            {
                return lastUpdateTime;
            }
            set
            {
                lastUpdateTime = value;
                OnPropertyChanged("LastUpdateTime");
            }
        }
    }
}
