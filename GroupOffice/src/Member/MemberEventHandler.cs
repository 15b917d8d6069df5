/*
 * Lazily created singleton that broadcasts favorite-user additions and removals to Notify
 * subscribers, passing the message type and the user id.
 */
using GroupOffice.Organization;
using System;

namespace GroupOffice.Member
{
    /// <summary>
    /// 사용자(즐겨찾기) 변경 알림
    /// </summary>
    class MemberEventHandler
    {
        private static MemberEventHandler mInstance;

        /// <summary>
        /// Starts with an empty delegate, so raising Notify with no subscribers does not throw.
        /// </summary>
        public event Action<MemberEventMessageType, object> Notify = delegate { };

        public static MemberEventHandler Instance()
        {
            if (mInstance == null)
                mInstance = new MemberEventHandler();
            return mInstance;
        }

        public void notyAddFavoriteUser(string userId)
        {
            Notify(MemberEventMessageType.ADD_FAV_MEM, userId);
        }

        public void notyDelFavoriteUser(string userId)
        {
            Notify(MemberEventMessageType.DEL_FAV_MEM, userId);
        }
    }
}
