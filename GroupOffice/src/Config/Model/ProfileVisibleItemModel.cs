/*
 * Wraps a CompositeCollection of profile items, created empty, for binding to a list.
 */
using System.Windows.Data;

namespace GroupOffice.Config.Model
{
    class ProfileVisibleItemModel
    {
        public CompositeCollection items { get; set; }
        public ProfileVisibleItemModel()
        {
            items = new CompositeCollection();
        }
    }
}
