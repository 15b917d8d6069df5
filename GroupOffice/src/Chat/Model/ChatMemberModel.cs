/*
 * Builds a chat room's member list from a ChatMemberTO response. convertModelFromTO skips members
 * for which GroupCompany.ExistGroupInUser returns true. It prefixes each image path with the
 * default server URL and attaches the UserInfoModel held in UsersInfoMap under the same memberSeq.
 */
using System.Windows.Data;
using GroupOffice.Chat.TransObject;
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Organization.Model;

namespace GroupOffice.Chat.Model
{
    /// <summary>
    /// 대화방 멤버 목록 (나는 제외)
    /// </summary>
    public class ChatMemberModel
    {
        public CompositeCollection items { get; set; }

        public ChatMemberModel()
        {
            items = new CompositeCollection();
        }

        public static ChatMemberModel convertModelFromTO(ChatMemberTO ctto)
        {
            ChatMemberModel cmm = new ChatMemberModel();
            // A null data list gives an empty items collection, not null.
            if (ctto.data != null)
            {
                foreach (ChatMemberData cmd in ctto.data)
                {
                    if (ApplicationCommonData.data.GroupCompany.ExistGroupInUser(cmd.memberSeq))
                    {
                        continue;
                    }
                    ChatMemberModelItem item = new ChatMemberModelItem();
                    item.memberSeq = cmd.memberSeq;
                    item.memberName = cmd.memberName;
                    // memberImage is joined to the server URL by plain concatenation, so it must
                    // already carry any separator it needs.
                    item.memberImage = UrlManager.getDefaultServerURL() + cmd.memberImage;
                    item.jobTitle = cmd.jobTitle;
                    // The map value is cast to UserInfoModel, so the entry under memberSeq must be
                    // of that type for the cast to succeed.
                    item.userInfoModel = (UserInfoModel)UsersInfoMap.Instance().usersInfoMap[cmd.memberSeq];
                    cmm.items.Add(item);
                }
            }
            return cmm;
        }
    }

    public class ChatMemberModelItem
    {
        public string memberSeq { get; set; }
        public string memberName { get; set; }
        public string memberImage { get; set; }
        public string jobTitle { get; set; }
        public UserInfoModel userInfoModel { get; set; }
    }
}
