/*
 * Dialog for choosing which profile fields are shown, and in what order, for each company. The
 * left list offers the fields the company's profile policy permits. The right list is a
 * per-company collection kept in ProfileVisibleItemManager: it is first filled from the stored
 * comma-separated config, then edited in memory by add, remove and reorder actions. Switching
 * companies rebinds both lists without discarding edits made for other companies. Confirm writes
 * back every company whose collection was loaded and sets DialogResult from whether anything was
 * written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls;
using GroupOffice.Common;
using System.Xml.Linq;
using GroupOffice.Login;
using GroupOffice.Properties;
using GroupOffice.Config.Model;
using System.Collections;

namespace GroupOffice.Config
{
    /// <summary>
    /// ProfileVisibleConfigWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ProfileVisibleConfigWindow : Common.BaseWindow.BaseWindow
    {
        /// <summary>
        /// The company whose lists are shown and edited; it starts as the current company and
        /// follows the combo selection.
        /// </summary>
        private string ThisCompanyId;
        /// <summary>
        /// Holds the target collections of every company visited while the dialog is open; these
        /// collections are what Confirm saves.
        /// </summary>
        ProfileVisibleItemManager targetItemManager = new ProfileVisibleItemManager();

        public ProfileVisibleConfigWindow()
        {
            InitializeComponent();
            ThisCompanyId = ApplicationCommonData.data.CurruntCompany.CompanyId;
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            initializeBaseWindow();

            DisableMaximizeButton();
            SetParentWindowCenterPosition();

            // The combo is filled before the lists are bound, and selection events raised while it
            // fills are ignored by _CompaniesCombo_SelectionChanged.
            InitTargetCompanies();
            initVisibleItemSource();

            // The ListBox is bound to the manager's own collection, so later adds, removes and
            // swaps in the manager show up without rebinding.
            _VisibleItemTargetList.ItemsSource = targetItemManager.LoadTargetVisibleItems(ThisCompanyId);
        }

        protected override void SetOnTitleLeft(ContentPresenter presenter)
        {
            SetTitleText(Properties.Resources.SETTING_MEMBER_INDECATE_NUMBER, presenter);
        }

        private void InitTargetCompanies()
        {
            // With one valid company or none, the combo stays empty and hidden, and saving then
            // falls back to ThisCompanyId alone.
            if (ApplicationCommonData.data.GroupCompany.GetValidCompaniesCount() > 1)
            {
                _CompaniesCombo.Visibility = Visibility.Visible;
                _CompaniesCombo.Items.Clear();

                CompanyInfo curInfo;
                ComboBoxItem comboItem;
                foreach (DictionaryEntry item in ApplicationCommonData.data.GroupCompany.GetCompaniesHashtable())
                {
                    curInfo = (CompanyInfo)item.Value;
                    // Only companies with both UserPcMessengerAccessible and UserUseOrg set are
                    // listed, and the current company is preselected if it is among them.
                    if (curInfo.UserPcMessengerAccessible && curInfo.UserUseOrg)
                    {
                        comboItem = new ComboBoxItem();
                        comboItem.Content = curInfo.CompanyName;
                        comboItem.Tag = curInfo.CompanyId;
                        _CompaniesCombo.Items.Add(comboItem);

                        if (curInfo.CompanyId.Equals(ThisCompanyId))
                        {
                            _CompaniesCombo.SelectedItem = comboItem;
                        }
                    }
                }
            }
            else
            {
                _CompaniesCombo.Visibility = Visibility.Hidden;
            }
        }

        private void initVisibleItemSource()
        {
            ProfileVisibleItemModel model = new ProfileVisibleItemModel();
            CompanyInfo mCompanyInfo = ApplicationCommonData.data.GroupCompany.GetCompanyInfo(ThisCompanyId);
            try
            {
                ProfileVisibleItem item;
                // Iterates the fixed POSSBLE_VISIBLE_ITEMS order, so source entries always appear
                // in that order; a new model replaces the previous company's source list.
                foreach (var itemName in ProfileVisibleItemManager.POSSBLE_VISIBLE_ITEMS)
                {
                    if (mCompanyInfo.profileVisiblePolicy.visibleProfileItems.Contains(itemName))
                    {
                        item = new ProfileVisibleItem();
                        item.name = ProfileVisibleItemManager.POSSBLE_ITEM_NAMES[itemName].ToString();
                        item.value = itemName;
                        model.items.Add(item);
                    }
                }

                _VisibleItemSourceList.ItemsSource = model.items;
            }
            catch (Exception ex)
            {
                // On any failure the error is logged and the source list keeps its previous
                // ItemsSource.
                Util.Logger.writeError("initVisibleItemSource exception items=" + mCompanyInfo.profileVisiblePolicy.visibleProfileItems + ", ex=" + ex.Message);
            }
        }

        private bool SaveProfileVisibleItems()
        {
            bool hasSet = false;
            // Items has entries only when InitTargetCompanies filled the combo; then every listed
            // company is checked, otherwise only ThisCompanyId.
            if (_CompaniesCombo.Items != null && _CompaniesCombo.Items.Count > 0)
            {
                for (int i = 0; i < _CompaniesCombo.Items.Count; i++)
                {
                    string companyId = ((ComboBoxItem)_CompaniesCombo.Items[i]).Tag.ToString();
                    // hasItems means the collection exists, not that it is non-empty, so a visited
                    // company whose items were all removed is saved as an empty string, while a
                    // company never shown is left alone. Example: the combo holds A and B and only
                    // A was opened, so only A is written and true is returned.
                    if (targetItemManager.hasItems(companyId))
                    {
                        ApplicationConfigData.GetConfig().SetCompanyProfileVisibleItems(companyId, targetItemManager.GetItemValues(companyId));
                        hasSet = true;
                    }
                }
            }
            else
            {
                if (targetItemManager.hasItems(ThisCompanyId))
                {
                    ApplicationConfigData.GetConfig().SetCompanyProfileVisibleItems(ThisCompanyId, targetItemManager.GetItemValues(ThisCompanyId));
                    hasSet = true;
                }
            }

            return hasSet;
        }

        private void _ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            if (SaveProfileVisibleItems())
            {
                // True means at least one company's setting was written; false covers both Cancel
                // and a Confirm that wrote nothing.
                DialogResult = true;
            }
            else
            {
                DialogResult = false;
            }
        }

        private void _CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void _CompaniesCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While InitTargetCompanies is still adding items, setting SelectedItem raises this
            // event with fewer items than GetValidCompaniesCount, so it returns here. The handler
            // acts only once the combo holds that many items.
            if (sender.GetType() == typeof(ComboBox) && ((ComboBox)sender).Items.Count != ApplicationCommonData.data.GroupCompany.GetValidCompaniesCount())
            {
                return;
            }

            // Reselecting the company already shown does nothing. Otherwise the source list is
            // rebuilt and the target list is bound to the new company's collection, which is
            // loaded from config on its first visit.
            if (targetItemManager != null && (!ThisCompanyId.Equals(((ComboBoxItem)((ComboBox)sender).SelectedItem).Tag.ToString())))
            {
                ThisCompanyId = ((ComboBoxItem)((ComboBox)sender).SelectedItem).Tag.ToString();
                initVisibleItemSource();

                _VisibleItemTargetList.ItemsSource = targetItemManager.LoadTargetVisibleItems(ThisCompanyId);
            }
        }

        private void AddItemButton_Click(object sender, RoutedEventArgs e)
        {
            if (_VisibleItemSourceList.SelectedItem != null)
            {
                // A copy is added rather than the source entry, and AddItem skips it when an item
                // with the same value is already in the target list.
                targetItemManager.AddItem(ThisCompanyId, ((ProfileVisibleItem)_VisibleItemSourceList.SelectedItem).convertTargetItem());
            }
        }

        private void SequenceDown_Click(object sender, RoutedEventArgs e)
        {
            targetItemManager.SequenceDown(ThisCompanyId, _VisibleItemTargetList);
        }

        private void SequenceUp_Click(object sender, RoutedEventArgs e)
        {
            targetItemManager.SequenceUp(ThisCompanyId, _VisibleItemTargetList);
        }

        private void _VisibleItemSourceList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (_VisibleItemSourceList.SelectedItem != null)
            {
                targetItemManager.AddItem(ThisCompanyId, ((ProfileVisibleItem)_VisibleItemSourceList.SelectedItem).convertTargetItem());
            }
        }

        private void _VisibleItemTargetList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // SelectedItem is null when nothing is selected, and RemoveItem ignores null.
            targetItemManager.RemoveItem(ThisCompanyId, _VisibleItemTargetList.SelectedItem);
        }

        private void Del_Click(object sender, RoutedEventArgs e)
        {
            targetItemManager.RemoveItem(ThisCompanyId, ((Button)sender).Tag);
        }
    }

    class ProfileVisibleItemManager
    {
        /// <summary>
        /// Fixed keys and display order of every selectable profile field. Each key must also be a
        /// key of POSSBLE_ITEM_NAMES, because its value is read with ToString when items are built.
        /// </summary>
        public static string[] POSSBLE_VISIBLE_ITEMS = new string[] { "grade", "duty", "job", "directTel", "mobileNo", "repTel", "fax", "selfInfo", "birthday", "anniversary" };

        public static Hashtable POSSBLE_ITEM_NAMES = new Hashtable()
        {
            {"grade", Resources.CIRCLE_TYPE_GRADE },
            {"duty", Resources.CIRCLE_TYPE_DUTY },
            {"job", Resources.PROFILE_JOB},
            {"directTel", Resources.MEMBER_INDICATE_DIRECT_TEL},
            {"mobileNo", Resources.MEMBER_INDICATE_MOBILE_NO},
            {"repTel", Resources.MEMBER_INDICATE_REP_TEL},
            {"fax", Resources.MEMBER_INDICATE_FAX},
            {"selfInfo", Resources.PROFILE_SELFINFO},
            {"birthday", Resources.PROFILE_BIRTHDAY},
            {"anniversary", Resources.PROFILE_ANNIVERSARY}
        };

        /// <summary>
        /// Maps a company id to a CompositeCollection of ProfileVisibleTargetItem; an entry's
        /// presence marks the company as loaded and due for saving.
        /// </summary>
        private Hashtable itemHash = new Hashtable();

        public CompositeCollection GetItems(string companyId)
        {
            // The first call for a company creates an empty collection. If that happens before
            // LoadTargetVisibleItems, the stored config is never read for that company.
            if (itemHash[companyId] == null)
            {
                itemHash.Add(companyId, new CompositeCollection());
            }

            return (CompositeCollection)itemHash[companyId];
        }

        public CompositeCollection LoadTargetVisibleItems(string companyId)
        {
            CompositeCollection visibleItems;
            // Config is read only when no collection exists yet; later calls return the in-memory
            // collection together with its edits.
            if (itemHash[companyId] == null)
            {
                visibleItems = GetItems(companyId);
                GroupOffice.Common.CompanyConfigInfo companyInfo = ApplicationConfigData.GetConfig().GetCompanyConfig(companyId);
                try
                {
                    // Stored names are split on commas, and unknown ones are skipped while stored
                    // order is kept, so "mobileNo,x,grade" yields mobileNo then grade. A null
                    // config or list is caught and logged, leaving an empty but registered
                    // collection.
                    string[] items = companyInfo.ProfileVisibleItems.Split(',');
                    ProfileVisibleTargetItem item;
                    foreach (var itemName in items)
                    {
                        if (Array.IndexOf(POSSBLE_VISIBLE_ITEMS, itemName) > -1)
                        {
                            item = new ProfileVisibleTargetItem();
                            item.name = POSSBLE_ITEM_NAMES[itemName].ToString();
                            item.value = itemName;
                            visibleItems.Add(item);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Util.Logger.writeError("loadTargetVisibleItems fail  companyInfo=" + companyInfo + ", ex=" + ex.Message);
                }
            }
            else
            {
                visibleItems = GetItems(companyId);
            }

            return visibleItems;
        }

        public bool hasItems(string companyId)
        {
            return itemHash[companyId] != null;
        }

        public string GetItemValues(string companyId)
        {
            StringBuilder sb = new StringBuilder();
            // Joins the values in current list order, so mobileNo then grade gives
            // "mobileNo,grade"; an empty collection gives an empty string.
            for (int i = 0; i < GetItems(companyId).Count; i++)
            {
                if (sb.Length == 0)
                {
                    sb.Append(((ProfileVisibleTargetItem)GetItems(companyId)[i]).value);
                }
                else
                {
                    sb.Append(",").Append(((ProfileVisibleTargetItem)GetItems(companyId)[i]).value);
                }
            }

            return sb.ToString();
        }

        public void AddItem(string companyId, object item)
        {
            if (!isExistTargetVisibleItem(companyId, item))
            {
                GetItems(companyId).Add(item);
            }
        }

        public void RemoveItem(string companyId, object item)
        {
            if (item != null)
            {
                GetItems(companyId).Remove(item);
            }
        }

        private bool isExistTargetVisibleItem(string companyId, object target)
        {
            bool isExist = false;

            // A null target counts as existing, so AddItem adds nothing for it.
            if (target == null)
            {
                return true;
            }

            for (int i = 0; i < GetItems(companyId).Count; i++)
            {
                // Duplicates are judged by value alone, not by object identity; both the target
                // and the list entries must be ProfileVisibleTargetItem.
                isExist = ((ProfileVisibleTargetItem)target).value.Equals(((ProfileVisibleTargetItem)GetItems(companyId)[i]).value);
                if (isExist)
                {
                    break;
                }
            }

            return isExist;
        }

        public void SequenceUp(string companyId, ListBox listBox)
        {
            // The ListBox index is used directly as an index into the company's collection, which
            // works because the list is bound to that collection. Example: index 2 swaps entries 1
            // and 2 and moves the selection to 1, while index 0 or -1 (no selection) does nothing.
            int targetCurIndex = listBox.SelectedIndex;
            if (targetCurIndex > 0)
            {
                object prevItem = GetItems(companyId)[targetCurIndex - 1];
                object selectedItem = GetItems(companyId)[targetCurIndex];
                object temp = prevItem;
                GetItems(companyId)[targetCurIndex - 1] = selectedItem;
                GetItems(companyId)[targetCurIndex] = temp;

                listBox.SelectedIndex = targetCurIndex - 1;
            }
        }

        public void SequenceDown(string companyId, ListBox listBox)
        {
            int targetCurIndex = listBox.SelectedIndex;
            // Valid indexes run from 0 to Count - 2, since the last item has nothing below it; the
            // selection follows the item down.
            if (targetCurIndex >= 0 && (targetCurIndex < GetItems(companyId).Count - 1))
            {
                object nextItem = GetItems(companyId)[targetCurIndex + 1];
                object selectedItem = GetItems(companyId)[targetCurIndex];
                object temp = nextItem;
                GetItems(companyId)[targetCurIndex + 1] = selectedItem;
                GetItems(companyId)[targetCurIndex] = temp;

                listBox.SelectedIndex = targetCurIndex + 1;
            }
        }
    }
}
