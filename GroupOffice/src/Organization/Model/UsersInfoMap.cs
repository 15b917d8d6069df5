/*
 * A process-wide lookup of every user keyed by user id, reached through one lazily created
 * instance. GetRepUsers scans it for all users that share the given user's representative account.
 */
using System.Collections;
using System.Collections.Generic;

namespace GroupOffice.Organization.Model
{
    /// <summary>
    /// 로그인 시 로컬 DB에서 읽은 전체 사용자 (userId -> UserInfoModel)
    /// </summary>
    public class UsersInfoMap
    {
        private static UsersInfoMap mInstance;

        public Hashtable usersInfoMap = new Hashtable();

        public static UsersInfoMap Instance()
        {
            if (mInstance == null)
                mInstance = new UsersInfoMap();
            return mInstance;
        }

        /// <summary>
        /// 같은 대표 계정(RepId)을 가진 모든 계열사 사용자
        /// </summary>
        public IEnumerable<UserInfoModel> GetRepUsers(string userSeq)
        {
            List<UserInfoModel> users = new List<UserInfoModel>();
            UserInfoModel user = usersInfoMap[userSeq] as UserInfoModel;
            if (user == null)
                return users;

            // Walks every entry, so the cost grows with the user count. The user itself is
            // included because its RepId matches its own. An unknown userSeq or a null RepId gives
            // an empty list.
            foreach (DictionaryEntry entry in usersInfoMap)
            {
                UserInfoModel item = (UserInfoModel)entry.Value;
                if (user.RepId != null && user.RepId.Equals(item.RepId))
                    users.Add(item);
            }
            return users;
        }
    }
}
