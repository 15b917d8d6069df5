/*
 * Name and value pairs for profile fields. ProfileVisibleItem is the source-list entry, and
 * convertTargetItem makes a separate ProfileVisibleTargetItem copy for the target list.
 */
using System.Web.SessionState;

namespace GroupOffice.Config.Model
{
    public class ProfileVisibleTargetItem
    {
        public string name { get; set; }
        public string value { get; set; }
    }

    public class ProfileVisibleItem
    {
        public ProfileVisibleTargetItem convertTargetItem()
        {
            return new ProfileVisibleTargetItem()
            {
                name = this.name,
                value = this.value
            };
        }

        public string name { get; set; }
        public string value { get; set; }
    }
}
