/*
 * Bindable state for the message list window. TotalCount and SelectdPage raise change
 * notifications through the base class, and Pager is an observable list of page choices that the
 * window fills through addPage.
 */
using GroupOffice.Common;
using System.Collections.ObjectModel;

namespace GroupOffice.AlimTalk.Model
{
    class AlimTalkWindowDataContext : DataContextBase
    {
        private string totalCount;
        private string selectdPage;

        public ObservableCollection<PageComboData> Pager { get; set; }

        public AlimTalkWindowDataContext()
        {
            Pager = new ObservableCollection<PageComboData>();
        }

        public string TotalCount
        {
            get { return totalCount; }
            set { totalCount = value; OnPropertyChanged("TotalCount"); }
        }

        public string SelectdPage
        {
            get { return selectdPage; }
            set { selectdPage = value; OnPropertyChanged("SelectdPage"); }
        }

        /// <summary>
        /// Adding to the ObservableCollection notifies bound controls, so the page list updates
        /// without the Pager property being replaced.
        /// </summary>
        public void addPage(PageComboData data)
        {
            Pager.Add(data);
        }
    }

    class PageComboData
    {
        public string display { get; set; }
        public string value { get; set; }
    }
}
