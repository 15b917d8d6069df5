/*
 * Base view-model for organization-chart tree rows. It keeps expand and select state and raises
 * PropertyChanged on every set so a bound TreeView updates. Child rows are kept in a
 * CompositeCollection, which can mix different item types.
 */
using System.ComponentModel;
using System.Windows.Data;

namespace GroupOffice.Organization.Model
{
    /// <summary>
    /// 조직도 TreeView 항목의 기본 모델 (펼침/선택 상태, 하위 항목)
    /// </summary>
    public class TreeViewItemViewModel : INotifyPropertyChanged
    {
        private bool mIsExpanded;
        private bool mIsSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public TreeViewItemViewModel()
        {
            // Children starts empty rather than null, so binding and Add calls work right after
            // construction.
            Children = new CompositeCollection();
        }

        public CompositeCollection Children { get; set; }

        public int depth { get; set; }

        public bool IsExpanded
        {
            get { return mIsExpanded; }
            set { mIsExpanded = value; OnPropertyChanged("IsExpanded"); }
        }

        public bool IsSelected
        {
            get { return mIsSelected; }
            set { mIsSelected = value; OnPropertyChanged("IsSelected"); }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // The null check skips raising the event when nothing is subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
