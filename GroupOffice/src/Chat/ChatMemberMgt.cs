/*
 * Keeps the member list of a chat window up to date. For a group chat it binds a list box either
 * to a pending member list, when the room has no ChatSeq yet, or to members fetched from the
 * server by a ChatWorker. Two collections carry the state: _ChatMemberSource holds confirmed room
 * members and mPreChatMembers holds members picked before the room exists, and
 * SendMessageChatMemberAfter moves the second into the first. Dropped or selected people either
 * open a new ChatWindow (single chat), join the pending list, or are sent to the server as an
 * invite that also writes a notice line into the chat history. Join, leave and kickout messages
 * then edit the confirmed list, and the shown count and title are recomputed from it.
 * InitializeChatMemberList has to run before anything that touches _membersListBox.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;
using System.Windows.Data;
using GroupOffice.Chat.Model;
using GroupOffice.Chat.TransObject;
using GroupOffice.Chat.Worker;
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Config;
using GroupOffice.Define;
using GroupOffice.Member;
using GroupOffice.Member.Model;
using GroupOffice.Organization.Model;
using GroupOffice.Properties;
using GroupOffice.Util;

namespace GroupOffice.Chat
{
    public class ChatMemberMgt
    {
        /// <summary>
        /// List limit used by every add path: each check rejects when the list already holds
        /// MAX_CHAT_MEMBER_COUNT - 1 entries. With 150, a list at 149 entries refuses the next
        /// person and shows ALERT_MAX_MEMBER formatted with 150.
        /// </summary>
        public const int MAX_CHAT_MEMBER_COUNT = 150;
        /// <summary>
        /// Window whose data context (chat type, ChatSeq, counts, title) this class reads and
        /// writes.
        /// </summary>
        private ChatWindow mChatWindow;
        /// <summary>
        /// Set only by GetChatMember, so DestroyMgt can reach the fetch worker; the invite workers
        /// in InvitedRoomMember are local and never stored.
        /// </summary>
        private ChatWorker mChatWorker;

        /// <summary>
        /// Pending members of a room that has no ChatSeq yet. The pending branch of
        /// InitializeChatMemberList and the add paths dereference it without a null check, so the
        /// caller must assign it before those run.
        /// </summary>
        public ChatMemberModel mPreChatMembers { get; set; }

        /// <summary>
        /// Taken from the window resource "MemberList" in InitializeChatMemberList; stays null for
        /// single chats.
        /// </summary>
        private ListBox _membersListBox;
        /// <summary>
        /// Confirmed members. GetChatMember replaces the whole collection with the server result,
        /// so a reference taken before the fetch completes still points to the earlier empty
        /// collection.
        /// </summary>
        private CompositeCollection _ChatMemberSource = new CompositeCollection();

        public ChatMemberMgt(ChatWindow cw)
        {
            mChatWindow = cw;
        }

        /// <summary>
        /// Asks the fetch worker to clear its completion delegate. Does nothing when no fetch was
        /// started, as in single chats or rooms without a ChatSeq.
        /// </summary>
        public void DestroyMgt()
        {
            if (mChatWorker != null)
            {
                mChatWorker.ClearCommandCompleteDelegate();
            }
        }

        public void InitializeChatMemberList()
        {
            // Single chats get no member list box.
            if (mChatWindow.mDataCtx.mChatType == ChatType.single)
                return;

            _membersListBox = (ListBox)mChatWindow.FindResource("MemberList");
            mChatWindow.LeftContentPresenter.Content = _membersListBox;

            // A null or empty ChatSeq means the room has not been created yet. The list shows the
            // pending members, and the count is pending plus one: 3 pending entries show "4".
            if (mChatWindow.mDataCtx.ChatSeq == null || mChatWindow.mDataCtx.ChatSeq.Equals(String.Empty))
            {
                // WPF rejects setting ItemsSource while Items still holds entries, so Items is
                // cleared first.
                _membersListBox.Items.Clear();
                _membersListBox.ItemsSource = mPreChatMembers.items;
                mChatWindow.mDataCtx.RoomLabel = String.Format(Resources.LAB_GROUPCHAT);
                mChatWindow.mDataCtx.MemberCount = (mPreChatMembers.items.Count + 1).ToString();
                mChatWindow.SetLiveChatWindow();
                return;
            }
            else
            {
                // The room exists, so its members are loaded from the server asynchronously.
                GetChatMember();
            }
        }

        #region 멤버정보를 가져온다
        /// <summary>
        /// Attaches the completion handler before GetChatMemberCommand is sent, so the result
        /// cannot arrive unhandled.
        /// </summary>
        private void GetChatMember()
        {
            mChatWorker = new ChatWorker();
            mChatWorker.CommandComplete += delegate(CommandResultTO obj)
            {
                CommandResultTO result = obj;
                ChatMemberTO ctto;
                // A GOException payload is shown to the user, and then the window is closed.
                if (result.obj != null && result.obj.GetType() == typeof(GOException))
                {
                    GOMsgBox.Show(result.obj as GOException, mChatWindow);
                    mChatWindow.Close();
                }
                else if (result.code.Equals(GOExCode.SUCCESS))
                {
                    ctto = result.obj as ChatMemberTO;
                    CompanyInfo ci = null;
                    // Stops at the first member for whom GetUserInCompanyInfo returns a company.
                    // If none does, ci stays null and the company name is left unchanged.
                    foreach (ChatMemberData cmd in ctto.data)
                    {
                        ci = ApplicationCommonData.data.GroupCompany.GetUserInCompanyInfo(cmd.memberSeq);
                        if (ci != null)
                        {
                            break;
                        }
                    }
                    if (ci != null)
                    {
                        mChatWindow.SetCompanyName(ci.CompanyName, ci.UserId);
                    }

                    // Replaces the confirmed list with the server result. The count is that size
                    // plus one: 5 members show "6".
                    _ChatMemberSource = ChatMemberModel.convertModelFromTO(ctto).items;
                    mChatWindow.mDataCtx.MemberCount = (_ChatMemberSource.Count + 1).ToString();
                    _membersListBox.ItemsSource = _ChatMemberSource;
                    mChatWindow.SetLiveChatWindow();
                }
                else if (result.code.Equals(GOExCode.ERR_S_BAD_REQUEST) && result.obj != null)
                {
                    ctto = result.obj as ChatMemberTO;
                    if (ctto.name.Equals(GOExCode.EXP_NAME_UNAVAILABLE_MEMBER))
                    {
                        mChatWindow.SetLeaveChatWindow();
                    }
                    else
                    {

                        GOMsgBox.Show(ctto, mChatWindow);
                        mChatWindow.Close();
                    }
                }
                else
                {
                    GOMsgBox.Show(result, mChatWindow);
                    mChatWindow.Close();
                }
            };
            mChatWorker.GetChatMemberCommand(mChatWindow.mDataCtx.ChatSeq);
        }
        #endregion

        /// <summary>
        /// Sums confirmed and pending entries without the extra one added to the displayed count.
        /// For example, 4 confirmed and 2 pending give 6.
        /// </summary>
        public int GetCurrentMemberCount()
        {
            int count = 0;

            if (_ChatMemberSource != null)
            {
                count += _ChatMemberSource.Count;
            }

            if (mPreChatMembers != null && mPreChatMembers.items != null)
            {
                count += mPreChatMembers.items.Count;
            }

            return count;
        }

        public String GetCurrentChatMemberNames()
        {
            // In single chats ChatSeq itself is the UsersInfoMap key of the other person.
            if (mChatWindow.mDataCtx.mChatType == ChatType.single)
            {
                return ((UserInfoModel)UsersInfoMap.Instance().usersInfoMap[mChatWindow.mDataCtx.ChatSeq]).Name;
            }
            else
            {
                // count starts at 1 and grows once per listed member, so the label gets one more
                // than the listed names. For example, confirmed A and B plus pending C give count
                // 4 and the text label(4) followed by "A, B, C".
                int count = 1;
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < _ChatMemberSource.Count; i++)
                {
                    ChatMemberModelItem item = _ChatMemberSource[i] as ChatMemberModelItem;
                    if (i == 0)
                    {
                        // Uses the name from UsersInfoMap and falls back to the stored memberName
                        // when the lookup gives null.
                        sb.Append(((UserInfoModel)UsersInfoMap.Instance().usersInfoMap[item.memberSeq])?.Name ?? item.memberName);
                    }
                    else
                    {
                        sb.Append(", " + (((UserInfoModel)UsersInfoMap.Instance().usersInfoMap[item.memberSeq])?.Name ?? item.memberName));
                    }
                    count++;
                }

                if (mPreChatMembers != null && mPreChatMembers.items.Count > 0)
                {
                    for (int i = 0; i < mPreChatMembers.items.Count; i++)
                    {
                        ChatMemberModelItem item = mPreChatMembers.items[i] as ChatMemberModelItem;
                        // The separator depends on sb.Length, so no comma comes first when the
                        // confirmed list is empty.
                        sb.Append((sb.Length > 0 ? ", " : "") + (((UserInfoModel)UsersInfoMap.Instance().usersInfoMap[item.memberSeq])?.Name ?? item.memberName));
                        count++;
                    }
                }
                return String.Format(Resources.LAB_RECENT_MEMBERCOUNT, count) + sb.ToString();
            }
        }

        public List<GroupViewModel> GetCurrentChatMemberList()
        {
            List<GroupViewModel> gvmList = new List<GroupViewModel>();
            GroupViewModel gvml = null;
            // A single chat yields one entry, built from the map entry of the other person.
            if (mChatWindow.mDataCtx.mChatType == ChatType.single)
            {
                gvml = new GroupViewModel();
                gvml.UserInfo = (UserInfoModel)UsersInfoMap.Instance().usersInfoMap[mChatWindow.mDataCtx.ChatSeq];
                gvmList.Add(gvml);
            }
            else
            {
                for (int i = 0; i < _ChatMemberSource.Count; i++)
                {
                    ChatMemberModelItem item = _ChatMemberSource[i] as ChatMemberModelItem;
                    gvml = new GroupViewModel();
                    gvml.UserInfo = (UserInfoModel)UsersInfoMap.Instance().usersInfoMap[item.memberSeq];
                    // A confirmed member with no UsersInfoMap entry gets a UserInfoModel built
                    // from the list item, plus a NameTitle of "name jobTitle".
                    if (gvml.UserInfo == null)
                    {
                        gvml.UserInfo = new UserInfoModel();
                        gvml.UserInfo.Thumbnail = item.memberImage;
                        gvml.UserInfo.UserId = item.memberSeq;
                        gvml.UserInfo.Name = item.memberName;
                        gvml.UserInfo.Position = item.jobTitle;
                        gvml.NameTitle = item.memberName + " " + item.jobTitle;
                    }
                    gvmList.Add(gvml);
                }

                // Pending members are added with whatever the map lookup returns, without that
                // fallback.
                if (mPreChatMembers != null && mPreChatMembers.items.Count > 0)
                {
                    for (int i = 0; i < mPreChatMembers.items.Count; i++)
                    {
                        ChatMemberModelItem item = mPreChatMembers.items[i] as ChatMemberModelItem;
                        gvml = new GroupViewModel();
                        gvml.UserInfo = (UserInfoModel)UsersInfoMap.Instance().usersInfoMap[item.memberSeq];
                        gvmList.Add(gvml);
                    }
                }
            }
            return gvmList;
        }

        /// <summary>
        /// Copies picture, name, id and position from an org-chart person. userInfoModel is not set
        /// here; callers that need it call setUserInfoModel.
        /// </summary>
        private ChatMemberModelItem ConvertChatMemberModelItem(OrgaPersonViewModel op)
        {
            ChatMemberModelItem cmmi = new ChatMemberModelItem();
            cmmi.memberImage = op.UserInfo.Thumbnail;
            cmmi.memberName = op.UserInfo.Name;
            cmmi.memberSeq = op.UserInfo.UserId;
            cmmi.jobTitle = op.UserInfo.Position;
            return cmmi;
        }

        /// <summary>
        /// Builds an item for the other person of a single chat from the data context: ChatSeq as
        /// memberSeq and ChatTitle as name.
        /// </summary>
        private ChatMemberModelItem GetCurrentMemberModelItem()
        {
            ChatMemberModelItem cmmi = new ChatMemberModelItem();
            cmmi.memberSeq = mChatWindow.mDataCtx.ChatSeq;
            cmmi.memberName = mChatWindow.mDataCtx.ChatTitle;
            cmmi.memberImage = mChatWindow.mDataCtx.MemberImage;
            return cmmi;
        }

        /// <summary>
        /// Compares people by RepId taken from UsersInfoMap, not by memberSeq. Two different
        /// memberSeqs that share a RepId count as one person, and entries without a map entry never
        /// match.
        /// </summary>
        private bool CheckExistMember(CompositeCollection chatMembersCol, String repId)
        {
            for (int i = 0; i < chatMembersCol.Count; i++)
            {
                UserInfoModel uim = (UserInfoModel)UsersInfoMap.Instance().usersInfoMap[((ChatMemberModelItem)chatMembersCol[i]).memberSeq];
                if (uim != null && uim.RepId.Equals(repId))
                    return true;
            }
            return false;
        }

        #region 멤버 초대 Drag & Drop
        public void InvitedChatMemberFromDrop(List<OrgaPersonViewModel> opl)
        {
            // Publish/subscribe chats ignore drops.
            if (mChatWindow.mDataCtx.mChatType == ChatType.pubsub)
                return;

            ChatMemberModel cmm = new ChatMemberModel();
            // Removes people from the dropped set that repeat within it, by RepId, before any
            // other check.
            foreach (OrgaPersonViewModel op in opl)
            {
                if (!CheckExistMember(cmm.items, op.UserInfo.RepId))
                    cmm.items.Add(ConvertChatMemberModelItem(op));
            }

            // Dropping onto a single chat does not change it. It opens a new ChatWindow with the
            // dropped people plus the current partner, whom it adds unless the partner is among
            // them.
            if (mChatWindow.mDataCtx.mChatType == ChatType.single)
            {
                if (!CheckExistMember(cmm.items, ((UserInfoModel)UsersInfoMap.Instance().usersInfoMap[mChatWindow.mDataCtx.ChatSeq]).RepId))
                    cmm.items.Add(GetCurrentMemberModelItem());

                ChatNewWindowArg chatArg = new ChatNewWindowArg();
                chatArg.parent = mChatWindow;
                chatArg.members = cmm;

                GroupOffice.Common.BaseWindow.BaseWindow.ShowActiveSingleWindow(typeof(ChatWindow), null, chatArg);
            }
            else
            {
                // A room the user has left accepts no invitations.
                if (mChatWindow.IsLeaveRoom)
                {
                    return;
                }

                if (mChatWindow.mDataCtx.ChatSeq == null || mChatWindow.mDataCtx.ChatSeq.Equals(String.Empty))
                {
                    // The limit is checked again before each person, and break skips the rest. For
                    // example, with 148 pending and 3 dropped, the first is added, reaching 149,
                    // and the second triggers the alert.
                    for (int i = 0; i < cmm.items.Count; i++)
                    {
                        if (mPreChatMembers.items.Count >= MAX_CHAT_MEMBER_COUNT - 1)
                        {
                            String msg = String.Format(Resources.ALERT_MAX_MEMBER, MAX_CHAT_MEMBER_COUNT);
                            GOMsgBox.Show(msg, mChatWindow);
                            break;
                        }
                        if (!CheckExistMember(mPreChatMembers.items, ((UserInfoModel)UsersInfoMap.Instance().usersInfoMap[((ChatMemberModelItem)cmm.items[i]).memberSeq]).RepId))
                        {
                            mPreChatMembers.items.Add(cmm.items[i]);
                        }
                    }
                    // Count and title are updated once, after the loop.
                    mChatWindow.mDataCtx.MemberCount = (mPreChatMembers.items.Count + 1).ToString();
                    setChatTitle();
                    return;
                }
                else
                {
                    // memberCount counts queued invitees on top of the confirmed size. This is
                    // needed because _ChatMemberSource does not change here; it grows only when
                    // join messages reach ProcChatMessageTO.
                    int memberCount = _ChatMemberSource.Count;
                    InvitedRoomReqTO irrto = new InvitedRoomReqTO();
                    for (int i = 0; i < cmm.items.Count; i++)
                    {
                        if (memberCount >= MAX_CHAT_MEMBER_COUNT - 1)
                        {
                            String msg = String.Format(Resources.ALERT_MAX_MEMBER, MAX_CHAT_MEMBER_COUNT);
                            GOMsgBox.Show(msg, mChatWindow);
                            break;
                        }
                        if (!CheckExistMember(_ChatMemberSource, ((UserInfoModel)UsersInfoMap.Instance().usersInfoMap[((ChatMemberModelItem)cmm.items[i]).memberSeq]).RepId))
                        {
                            irrto.buddySeq.Add(((ChatMemberModelItem)cmm.items[i]).memberSeq);
                            memberCount++;
                        }
                    }
                    // The server is called only when at least one new person remains.
                    if (irrto.buddySeq.Count > 0)
                        InvitedRoomMember(irrto);
                }
            }
        }

        public void InvitedChatMemberFromDrop(OrgaPersonViewModel op)
        {
            // People for whom ExistGroupInUser returns true are ignored, as are publish/subscribe
            // chats.
            if (ApplicationCommonData.data.GroupCompany.ExistGroupInUser(op.UserInfo.UserId) ||
               mChatWindow.mDataCtx.mChatType == ChatType.pubsub)
                return;

            ChatMemberModel cmm = new ChatMemberModel();
            ChatMemberModelItem item = ConvertChatMemberModelItem(op);

            if (mChatWindow.mDataCtx.mChatType == ChatType.single)
            {
                // Dropping the current partner onto a single chat does nothing. Anyone else opens
                // a new two-person ChatWindow.
                if(((UserInfoModel)UsersInfoMap.Instance().usersInfoMap[mChatWindow.mDataCtx.ChatSeq]).RepId.Equals(
                    ((UserInfoModel)UsersInfoMap.Instance().usersInfoMap[item.memberSeq]).RepId))
                {
                    return;
                }
                cmm.items.Add(item);
                cmm.items.Add(GetCurrentMemberModelItem());

                ChatNewWindowArg chatArg = new ChatNewWindowArg();
                chatArg.parent = mChatWindow;
                chatArg.members = cmm;
                GroupOffice.Common.BaseWindow.BaseWindow.ShowActiveSingleWindow(typeof(ChatWindow), null, chatArg);
            }
            else
            {
                if (mChatWindow.IsLeaveRoom)
                {
                    return;
                }

                // Attaches the UsersInfoMap entry to the item before it is stored anywhere.
                setUserInfoModel(item, item.memberSeq);
                if (mChatWindow.mDataCtx.ChatSeq == null || mChatWindow.mDataCtx.ChatSeq.Equals(String.Empty))
                {
                    // For a pending room the duplicate check runs before the limit check.
                    if (CheckExistMember(mPreChatMembers.items, ((UserInfoModel)UsersInfoMap.Instance().usersInfoMap[item.memberSeq]).RepId))
                    {
                        GOMsgBox.Show(Resources.ALERT_EXIST_MEMBER, mChatWindow);
                        return;
                    }
                    if (mPreChatMembers.items.Count >= MAX_CHAT_MEMBER_COUNT - 1)
                    {
                        String msg = String.Format(Resources.ALERT_MAX_MEMBER, MAX_CHAT_MEMBER_COUNT);
                        GOMsgBox.Show(msg, mChatWindow);
                        return;
                    }
                    mPreChatMembers.items.Add(item);
                    mChatWindow.mDataCtx.MemberCount = (mPreChatMembers.items.Count + 1).ToString();
                    setChatTitle();
                    return;
                }
                else
                {
                    // For an existing room the limit check runs before the duplicate check, so a
                    // full room shows the limit alert even for someone already in it.
                    if (_ChatMemberSource.Count >= MAX_CHAT_MEMBER_COUNT - 1)
                    {
                        String msg = String.Format(Resources.ALERT_MAX_MEMBER, MAX_CHAT_MEMBER_COUNT);
                        GOMsgBox.Show(msg, mChatWindow);
                        return;
                    }

                    if (CheckExistMember(_ChatMemberSource, ((UserInfoModel)UsersInfoMap.Instance().usersInfoMap[item.memberSeq]).RepId))
                    {
                        GOMsgBox.Show(Resources.ALERT_EXIST_MEMBER, mChatWindow);
                        return;
                    }

                    InvitedRoomReqTO irrto = new InvitedRoomReqTO();
                    irrto.buddySeq.Add(item.memberSeq);
                    InvitedRoomMember(irrto);
                }
            }
        }
        #endregion

        /// <summary>
        /// Sends the invite asynchronously and shows an error only on a non-success result. The
        /// notice line is added right away, without waiting for that result.
        /// </summary>
        private void InvitedRoomMember(InvitedRoomReqTO irrto)
        {
            ChatWorker cw = new ChatWorker();
            cw.CommandComplete += delegate(CommandResultTO obj)
            {
                CommandResultTO result = obj;
                if (!result.code.Equals(GOExCode.SUCCESS))
                {
                    GOMsgBox.Show(result, mChatWindow);
                }
            };
            cw.InvitedRoomCommand(mChatWindow.mDataCtx.ChatSeq, irrto);

            string invitedNames = string.Empty;

            UserInfoModel uim;
            ChatHistoryModel chm = new ChatHistoryModel();

            foreach (String t in irrto.buddySeq)
            {
                uim = (UserInfoModel)UsersInfoMap.Instance().usersInfoMap[t];

                // Builds "A, B, C" from the UsersInfoMap names; the first name gets no separator.
                // The notice is that text followed by LAB_CHAT_ROOMINVITE.
                if(invitedNames == string.Empty)
                    invitedNames = uim.Name;
                else
                    invitedNames = invitedNames + ", " + uim.Name;
            }

            NotyLine notyLine = new NotyLine();
            notyLine.message = invitedNames + Resources.LAB_CHAT_ROOMINVITE;
            notyLine.createdAt = TimeUtil.GetCreateTime();

            chm.items.Add(notyLine);
            mChatWindow.chatHistoryController.AddTailChatHistory(chm);
        }

        #region ChatMemberDialogController 윈도우로 부터 멤버 초대에 대해 처리
        public void InvitedRoomMember(GroupWindow gw)
        {
            // Invites the people selected in a GroupWindow into the current room.
            InvitedRoomMember(GetSelectedChatMemberFromGroupWindow(gw));
        }

        private InvitedRoomReqTO GetSelectedChatMemberFromGroupWindow(GroupWindow gw)
        {
            InvitedRoomReqTO irrto = new InvitedRoomReqTO();
            foreach (GroupViewModel item in gw.mDataCtx.SelectedGroupCollection)
            {
                // Selected items with isConCreate set are left out of the request.
                if (!item.isConCreate)
                {
                    irrto.buddySeq.Add(item.UserInfo.UserId);
                }
            }
            return irrto;
        }
        #endregion

        #region ChatMemberDialogController 윈도우로 부터 멤버 초대에 대해 처리
        /// <summary>
        /// Turns every selected item into a member item with its map entry attached. Unlike the
        /// other GroupWindow paths, it neither skips isConCreate items nor removes duplicates.
        /// </summary>
        public ChatMemberModel GetChatMembersFromGroupWindow(GroupWindow gw)
        {
            ChatMemberModel cmm = new ChatMemberModel();
            foreach (GroupViewModel item in gw.mDataCtx.SelectedGroupCollection)
            {
                ChatMemberModelItem cmmItem = new ChatMemberModelItem();
                cmmItem.memberImage = item.UserInfo.Thumbnail;
                cmmItem.memberName = item.UserInfo.Name;
                cmmItem.memberSeq = item.UserInfo.UserId;
                cmmItem.jobTitle = item.UserInfo.Position;
                setUserInfoModel(cmmItem, item.UserInfo.UserId);
                cmm.items.Add(cmmItem);
            }
            return cmm;
        }

        /// <summary>
        /// Adds the selected non-isConCreate people to the pending list with no limit or duplicate
        /// check, updating count and title after each one.
        /// </summary>
        public void GetChatMembersFromGroupWindowAddPreChatMembers(GroupWindow gw)
        {
            foreach (GroupViewModel item in gw.mDataCtx.SelectedGroupCollection)
            {
                if (!item.isConCreate)
                {
                    ChatMemberModelItem cmmItem = new ChatMemberModelItem();
                    cmmItem.jobTitle = item.UserInfo.Position;
                    cmmItem.memberImage = item.UserInfo.Thumbnail;
                    cmmItem.memberName = item.UserInfo.Name;
                    cmmItem.memberSeq = item.UserInfo.UserId;
                    setUserInfoModel(cmmItem, item.UserInfo.UserId);
                    mPreChatMembers.items.Add(cmmItem);
                    mChatWindow.mDataCtx.MemberCount = (mPreChatMembers.items.Count + 1).ToString();
                    setChatTitle();
                }
            }
        }
        #endregion

        #region 대화 전송 이후 채팅 멤버 view, toolbar 에 대한 처리
        /// <summary>
        /// Moves pending members into the confirmed list, then rebinds the list box, which showed
        /// the pending collection. Items.Refresh redraws it. _membersListBox must already be set
        /// when pending members exist.
        /// </summary>
        public void SendMessageChatMemberAfter()
        {
            if (mPreChatMembers != null && mPreChatMembers.items.Count > 0)
            {
                for (int i = 0; i < mPreChatMembers.items.Count; i++)
                {
                    _ChatMemberSource.Add(mPreChatMembers.items[i]);
                }
                mPreChatMembers.items.Clear();
                _membersListBox.ItemsSource = _ChatMemberSource;
                _membersListBox.Items.Refresh();
            }
        }
        #endregion

        #region 채팅 멤버 리스트 view에서 삭제 처리
        /// <summary>
        /// Removes only the first pending entry whose memberSeq matches. Count and title are left
        /// for the caller.
        /// </summary>
        public void RemovePreChatMemberByView(String memberSeq)
        {
            for (int i = 0; i < mPreChatMembers.items.Count; i++)
            {
                if (((ChatMemberModelItem)(mPreChatMembers.items[i])).memberSeq.Equals(memberSeq))
                {
                    mPreChatMembers.items.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Removes the first confirmed entry with that memberSeq. ProcChatMessageTO recomputes
        /// count and title afterwards.
        /// </summary>
        private void RemoveMemberByView(String memberSeq)
        {
            for (int i = 0; i < _ChatMemberSource.Count; i++)
            {
                if (((ChatMemberModelItem)_ChatMemberSource[i]).memberSeq.Equals(memberSeq))
                {
                    _ChatMemberSource.RemoveAt(i);
                    break;
                }
            }
        }
        #endregion

        #region 메시지 구분 subType 에 대해 초대 처리
        public void ProcChatMessageTO(ChatMessageTO cmto)
        {
            if (mChatWindow.IsLeaveRoom)
            {
                return;
            }

            // The incoming subtype is upper-cased before it is compared with the ChatMessageTO
            // constants.
            if (cmto.subtype != null && cmto.subtype.ToUpper().Equals(ChatMessageTO.SUBTYPE_ROOMLEAVE))
            {
                RemoveMemberByView(cmto.from.userSeq);
            }
            else if (cmto.subtype != null && cmto.subtype.ToUpper().Equals(ChatMessageTO.SUBTYPE_ROOMKICKOUT))
            {
                // A kickout names the removed member in cmto.to, while a leave uses the sender.
                RemoveMemberByView(cmto.to);
            }
            else if (cmto.subtype != null && cmto.subtype.ToUpper().Equals(ChatMessageTO.SUBTYPE_ROOMJOIN))
            {
                bool isExistCheck = false;
                // A join is skipped when the sender's memberSeq is already listed. This compares
                // memberSeq, not RepId.
                for (int i = 0; i < _ChatMemberSource.Count; i++)
                {
                    if (((ChatMemberModelItem)_ChatMemberSource[i]).memberSeq.Equals(cmto.from.userSeq))
                    {
                        isExistCheck = true;
                        break;
                    }
                }
                if (!isExistCheck)
                {
                    ChatMemberModelItem cmmi = new ChatMemberModelItem();
                    // Builds the picture address from the default server URL, a slash and the
                    // relative userImg path.
                    cmmi.memberImage = UrlManager.getDefaultServerURL() + "/" + cmto.from.userImg;
                    cmmi.memberName = cmto.from.userName;
                    cmmi.memberSeq = cmto.from.userSeq;
                    cmmi.jobTitle = cmto.from.userPosition;
                    setUserInfoModel(cmmi, cmto.from.userSeq);
                    _ChatMemberSource.Add(cmmi);
                }
            }
            // Runs for every message that gets past the left-room check, whatever its subtype: 5
            // confirmed members show "6".
            mChatWindow.mDataCtx.MemberCount = (_ChatMemberSource.Count + 1).ToString();
            setChatTitle();
        }
        #endregion

        private void setChatTitle()
        {
            // Formats LAB_RECENT_MEMBERCOUNT with the MemberCount string and appends RoomLabel, so
            // MemberCount must be updated before this is called.
            mChatWindow.mDataCtx.ChatTitle = String.Format(Resources.LAB_RECENT_MEMBERCOUNT, mChatWindow.mDataCtx.MemberCount) + " " + mChatWindow.mDataCtx.RoomLabel;
        }

        private void setUserInfoModel(ChatMemberModelItem chatMemberModelItem, String memberSeq)
        {
            // A null or empty memberSeq leaves the item's userInfoModel as it was; otherwise it
            // gets the map lookup result.
            if (memberSeq != null && !memberSeq.Equals(String.Empty))
            {
                UserInfoModel uim = (UserInfoModel)UsersInfoMap.Instance().usersInfoMap[memberSeq];
                chatMemberModelItem.userInfoModel = uim;
            }
        }
    }
}
