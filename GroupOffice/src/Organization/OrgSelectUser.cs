/*
 * Keeps a list of selected organization people in the order they were added, skipping any person
 * the list already contains so each appears only once.
 */
using GroupOffice.Organization.Model;
using System.Collections.Generic;

namespace GroupOffice.Organization
{
    public class OrgSelectUser
    {
        public List<OrgaPersonViewModel> mMultiSelectedItem = new List<OrgaPersonViewModel>();

        public void Add(OrgaPersonViewModel user)
        {
            // Contains uses OrgaPersonViewModel's Equals, so whether two separate objects count as
            // the same person depends on how that type defines equality.
            if (mMultiSelectedItem.Contains(user) == false)
            {
                mMultiSelectedItem.Add(user);
            }
        }

        public List<OrgaPersonViewModel> GetItems()
        {
            // Returns the live list rather than a copy, so a caller that changes it changes this
            // selection too.
            return mMultiSelectedItem;
        }

        public void Remove(OrgaPersonViewModel user)
        {
            mMultiSelectedItem.Remove(user);
        }

        public void Clear()
        {
            mMultiSelectedItem.Clear();
        }
    }
}
