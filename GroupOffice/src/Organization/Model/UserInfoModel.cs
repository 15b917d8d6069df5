/*
 * Holds one user's record for the organization chart, favorites and connection status. The profile
 * fields are plain properties set once. The favorite flag and the PC and mobile presence flags
 * raise PropertyChanged through InvalidateProperty, so bound views redraw. The constructor starts
 * the device tables and department list empty. UserInfoDeptsModel pairs each department id with
 * the user's member-type code.
 */
using GroupOffice.Define;
using GroupOffice.Service.TransObject;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace GroupOffice.Organization.Model
{
    /// <summary>
    /// 사용자 정보 (조직도, 즐겨찾기, 접속상태)
    /// </summary>
    public class UserInfoModel : INotifyPropertyChanged
    {
        /// <summary>
        /// A new user starts as not a favorite and offline on both PC and mobile until these flags
        /// are set.
        /// </summary>
        private FavoriteStatusType mFavoriteFlag = FavoriteStatusType.Off;
        private XmppPresenceType mPcConnectFlag = XmppPresenceType.Offline;
        private XmppPresenceType mMobileConnectFlag = XmppPresenceType.Offline;

        public event PropertyChangedEventHandler PropertyChanged;

        public UserInfoModel()
        {
            // Both device tables and Depts start empty rather than null, so callers can enumerate
            // or add to them at once.
            PCConnectDevices = new Hashtable();
            MobileConnectDevices = new Hashtable();
            Depts = new List<UserInfoDeptsModel>();
        }

        public string UserId { get; set; }

        public string RepId { get; set; }

        public string Name { get; set; }

        public string Position { get; set; }

        public string Thumbnail { get; set; }

        public string Email { get; set; }

        public string CompanyId { get; set; }

        public bool ApnsFlag { get; set; }

        public bool RoastedFlag { get; set; }

        public Hashtable PCConnectDevices { get; set; }

        public Hashtable MobileConnectDevices { get; set; }

        public IEnumerable<UserInfoDeptsModel> Depts { get; set; }

        public FavoriteStatusType FavoriteFlag
        {
            get { return mFavoriteFlag; }
            set { mFavoriteFlag = value; InvalidateProperty("FavoriteFlag"); }
        }

        public XmppPresenceType PcConnectFlag
        {
            get { return mPcConnectFlag; }
            set { mPcConnectFlag = value; InvalidateProperty("PcConnectFlag"); }
        }

        public XmppPresenceType MobileConnectFlag
        {
            get { return mMobileConnectFlag; }
            set { mMobileConnectFlag = value; InvalidateProperty("MobileConnectFlag"); }
        }

        /// <summary>
        /// This is public so a caller can raise a change for any property name, such as a plain
        /// property like Name, which does not notify on its own. Nothing is raised when there are
        /// no subscribers.
        /// </summary>
        public void InvalidateProperty(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// 사용자가 속한 부서와 부서 내 구분 (MemberType "0" 부서장, "1" 부부서장, "2" 부서원)
    /// </summary>
    public class UserInfoDeptsModel
    {
        public string DepartmentId { get; set; }

        public string MemberType { get; set; }
    }
}
