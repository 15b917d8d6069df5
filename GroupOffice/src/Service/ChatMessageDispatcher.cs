/*
 * Routes incoming XMPP traffic to the chat UI and to per-user connection state.
 * dispatchChatMessageTO first marks the sender online from the message's resource. It then
 * branches on message type: it finds or creates the matching ChatWindow through GetChatWindowArg
 * and ChatWindowManager, forwards the message, and notifies the recent-chat list, system tray,
 * taskbar and alert sound. dispatchPresence converts a server presence into an XmppPresenceTO and
 * applies it to every UserInfoModel sharing the sender's RepId. Both paths record connected
 * resources in the PCConnectDevices and MobileConnectDevices tables, which the PC and mobile flags
 * follow.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using GroupOffice.Util;
using GroupOffice.Chat;
using GroupOffice.Chat.TransObject;
using GroupOffice.Service.TransObject;
using GroupOffice.Organization.Model;

using System.Windows;
using GroupOffice.Common.Sqlite;
using agsXMPP.protocol.client;
using GroupOffice.Common;
using GroupOffice.Main;

namespace GroupOffice.Service
{
    public class ChatMessageDispatcher
    {
        public delegate void SystemTrayMessage(SystemTrayMessageTO stto);
        /// <summary>
        /// Raised with the tray title and text whenever notifyTaskBar runs. It starts with an empty
        /// delegate, so raising it with no subscribers does not throw.
        /// </summary>
        public event SystemTrayMessage XmppService_OnSystemTryMessage = delegate { };

        #region ChatMessage Process
        
        /// <summary>
        /// Builds the window lookup key (chat type, chat seq, user id) plus the sender's display
        /// fields. For a single chat, a sender that is a group user keys the window by toSeq;
        /// otherwise the window is keyed by the sender's seq. Group and pubsub messages are keyed
        /// by toSeq.
        /// </summary>
        private ChatWindowArg GetChatWindowArg(ChatMessageTO cmto)
        {
            ChatWindowArg arg = null;

            // Only the incoming subtype is upper-cased; the SUBTYPE_ constants are compared as
            // they are.
            if (cmto.subtype.ToUpper().Equals(ChatMessageTO.SUBTYPE_SINGLE))
            {
                arg = new ChatWindowArg();

                if (ApplicationCommonData.data.GroupCompany.ExistGroupInUser(cmto.@from.userSeq))
                {
                    arg.chatSeq = cmto.toSeq;
                    arg.userId = cmto.@from.userSeq;
                }
                else
                {
                    arg.chatSeq = cmto.@from.userSeq;
                    arg.userId = "confirm".Equals(cmto.type) ? cmto.senderSeq : cmto.toSeq; //내꺼면 from, 상대꺼면 to
                }

                arg.chatType = Define.ChatType.single;

            }
            else if (cmto.subtype.ToUpper().Equals(ChatMessageTO.SUBTYPE_GROUP))
            {
                arg = new ChatWindowArg();
                arg.chatSeq = cmto.toSeq;
                arg.chatType = Define.ChatType.room;

            }
            else if (cmto.subtype.ToUpper().Equals(ChatMessageTO.SUBTYPE_PUBSUB))
            {
                // Pubsub uses the ChatPubsubRecvArg subclass so the whole message travels with the
                // argument. userId comes from the sender company's info, or is empty when
                // GetCompanyInfo returns null.
                arg = new ChatPubsubRecvArg();
                arg.chatSeq = cmto.toSeq;
                arg.chatType = Define.ChatType.pubsub;
               

                CompanyInfo companyArg = ApplicationCommonData.data.GroupCompany.GetCompanyInfo(cmto.@from.companyId);
                if (companyArg != null)
                {
                    arg.userId = companyArg.UserId;
                }
                else
                {
                    arg.userId = "";
                }
                arg.pubsubUserSeq = cmto.@from.userSeq;
                ((ChatPubsubRecvArg)arg).chatMessage = cmto;
            }

            // These fields are filled from the sender for every subtype, and openType is always
            // EVENT for arguments built here.
            arg.openType = ChatWindow.ChatWindowOpenType.EVENT;
            arg.thumbNailPath = cmto.@from.userImg;
            arg.name = cmto.@from.userName.ToString();
            arg.jobTitle = cmto.@from.userPosition;

            return arg;
        }

        public void dispatchChatMessageTO(ChatMessageTO cmto)
        {
            // This runs before the type check, so every message, including confirms and presence,
            // updates the sender's online state first.
            checkUserConnectedFromChatMessage(cmto);

            string type = cmto.type.ToUpper();
            if (ChatMessageTO.TYPE_CONFIRM.Equals(type))
            {
                ChatWindowArg arg = GetChatWindowArg(cmto);

                ChatWindow cw = ChatWindowManager.GetChatWindow(arg.chatType, arg.chatSeq, arg.userId);

                // A confirm from a group user with no open window is dropped before any
                // recent-list or taskbar update.
                if (cw == null && ApplicationCommonData.data.GroupCompany.ExistGroupInUser(cmto.@from.userSeq))
                {
                    return;
                }


                if (cw != null)
                {
                    cw.ChatMessageEvent(cmto);
                }

                //새로운 안읽은 메시지가 들어옴을 최근대화목록에 Event를 보내준다.
                bool isNew = (cw != null && cw.IsActive) ? false : true;
                // isNew is true unless a window is open and active. notifyRecentChatContent acts
                // only when the type is TYPE_CHAT.
                notifyRecentChatContent(cmto, isNew);
                // The refresh key is the raw subtype joined to toSeq; for example, subtype
                // "single" and toSeq "42" give "single42".
                ChatEventHandler.Instance().notyReflashRecentChatPage( cmto.subtype+cmto.toSeq);
                TaskBarNotiEventHandler.Instance().MyNewUpdateEvent(null);

            }
            else if (ChatMessageTO.TYPE_CHAT.Equals(type))
            {
                ChatWindowArg arg = GetChatWindowArg(cmto);

                ChatWindow cw = ChatWindowManager.GetChatWindow(arg.chatType, arg.chatSeq, arg.userId);
                // With no window open, messages whose usePush is the exact string "false", or that
                // were sent by the current user, only update the recent list and open nothing.
                if (cw == null)
                {
                    if (cmto.usePush.Equals("false") || cmto.from.userSeq == ApplicationCommonData.data.My.UserId)
                    {
                        notifyRecentChatContent(cmto, false);
                        return;
                    }
                    // The new window is shown in every case, but it is only forced to the front
                    // when the build always opens chats active and the user's auto-open setting is
                    // on.
                    cw = new ChatWindow();
                    cw.SetBaseWindowParam(arg);

                    if (BuildConfig.GetConfig().IsAlwaysChatActiveOpen() && ApplicationConfigData.GetConfig().GetAutoChatWindowFlag())
                    {
                        showChatWindowForce(cw);
                    }
                    else
                    {
                        showChatWindow(cw);
                    }
                    // A newly opened window triggers the tray, taskbar, recent-list (not marked
                    // new) and sound notifications; the sound still depends on the user's setting.
                    notifyTaskBar(cmto);
                    notifyRecentChatContent(cmto, false);
                    playChatAlimSound();
                    
                    return;
                }

                // For an existing window the message is delivered first, and the notifications
                // that follow depend on the build setting and on IsActive.
                cw.ChatMessageEvent(cmto);

                // In always-active builds the sound is attempted for every message; otherwise it
                // is attempted only when the window is inactive.
                if (BuildConfig.GetConfig().IsAlwaysChatActiveOpen())
                {
                    if (ApplicationConfigData.GetConfig().GetAutoChatWindowFlag())
                    {
                        showChatWindowForce(cw);
                    }

                    if (!cw.IsActive)
                    {
                        notifyTaskBar(cmto);
                    }

                    //최근대화창에 글을 써준다.
                    notifyRecentChatContent(cmto, !cw.IsActive);

                    playChatAlimSound();
                }
                else
                {
                    //최근대화창에 글을 써준다.
                    notifyRecentChatContent(cmto, !cw.IsActive);
                    if (!cw.IsActive)
                    {
                        playChatAlimSound();
                    }
                }

            }
            else if (ChatMessageTO.TYPE_PRESENCE.Equals(type))
            {
                // Presence is routed only to room windows, with toSeq passed as both the chat seq
                // and the user id.
                ChatWindow cw = ChatWindowManager.GetChatWindow(Define.ChatType.room, cmto.toSeq, cmto.toSeq);

                if (cw != null)
                {
                    cw.ChatPresenceEnvent(cmto);
                }
            }
        }

        private void playChatAlimSound()
        {
            // The sound plays only when the user's alert-sound setting is on.
            if (ApplicationConfigData.GetConfig().GetAlimSoundFlag())
            {
                ControlUtil.PlayAlimSound();
            }
        }

        /// <summary>
        /// Restores, shows and activates the window. Setting Topmost on and then off raises it
        /// above other windows without leaving it pinned; this is skipped when it is already
        /// topmost.
        /// </summary>
        private void showChatWindowForce(ChatWindow cw)
        {
            cw.WindowState = System.Windows.WindowState.Normal;
            cw.Show();
            cw.Visibility = Visibility.Visible;
            cw.Activate();

            if (!cw.Topmost)
            {
                cw.Topmost = true;
                cw.Topmost = false;
            }
            cw.Focus();
        }

        /// <summary>
        /// Shows the window without changing WindowState or activating it.
        /// </summary>
        private void showChatWindow(ChatWindow cw)
        {
            cw.Show();
            cw.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// The tray text is the sender name, the localized from-message label, a newline and the
        /// message body. The taskbar notifier receives the whole message.
        /// </summary>
        private void notifyTaskBar(ChatMessageTO cmto)
        {
            SystemTrayMessageTO stto = new SystemTrayMessageTO();
            stto.Title = ControlUtil.GetAppTitleString();
            stto.Message = cmto.@from.userName + " " + Properties.Resources.LAB_FROM_MESSAGE + "\n " + cmto.message;
            XmppService_OnSystemTryMessage(stto);

            //taskbarnoti
            TaskBarNotiEventHandler.Instance().NotyNotiEvent(cmto);
        }

        /// <summary>
        /// Chooses the recent-list seq the same way GetChatWindowArg does: toSeq for group-user
        /// senders and rooms, otherwise the sender's seq.
        /// </summary>
        private void notifyRecentChatContent(ChatMessageTO cmto, bool isNew)
        {
            if (cmto.type.ToUpper().Equals(ChatMessageTO.TYPE_CHAT))
            {
                string seq = null;
                Define.ChatType chatType = Define.ChatType.single;

                if (cmto.subtype.ToUpper().Equals(ChatMessageTO.SUBTYPE_SINGLE))
                {
                    if (ApplicationCommonData.data.GroupCompany.ExistGroupInUser(cmto.@from.userSeq))
                    {
                        seq = cmto.toSeq;
                    }
                    else
                    {
                        seq = cmto.@from.userSeq;
                    }
                    chatType = Define.ChatType.single;
                }
                else if (cmto.subtype.ToUpper().Equals(ChatMessageTO.SUBTYPE_GROUP))
                {
                    seq = cmto.toSeq;
                    chatType = Define.ChatType.room;
                }

                ChatEventHandler.Instance().notyChatContent(chatType, seq, cmto.message, isNew);

            }
        }


        /// <summary>
        /// xmpp메시지로 사용자 연결상태 정보를 업데이트
        /// </summary>
        /// <param name="cmto"></param>
        private void checkUserConnectedFromChatMessage(ChatMessageTO cmto)
        {
            // A chat message is treated as an Online presence on the sending resource. It is
            // applied to each UserInfoModel that GetRepUsers returns for the sender's seq.
            // Exceptions are logged and swallowed, so dispatch of the message continues.
            try
            {
                XmppPresenceTO p = convertChatMessageToXmppPresenceTO(cmto);

                IEnumerable<UserInfoModel> userInfos = UsersInfoMap.Instance().GetRepUsers(p.UserSeq);

                foreach (UserInfoModel uim in userInfos)
                {
                    // A device is updated only while its flag is still Offline, and Web messages
                    // change nothing. Hashtable.Add throws on a key that is already present, which
                    // ends the loop in the catch.
                    if (p.Device == XmppDeviceType.PC)
                    {
                        //(Offline|Online + PC_resource) => PCConnectFlag Offline
                        //(Online+Mobile)에 있을 때 (Online+PC) --> 이를 수행시키지 않으면 Mobile은 Offline이 된다.
                        if (uim.PcConnectFlag == XmppPresenceType.Offline)
                        {
                            //online + Mobile 접속으 남아 있지 않은면.
                            uim.PCConnectDevices.Add(p.DeviceResource, p.Status);
                            // Status is always Online here, as set by
                            // convertChatMessageToXmppPresenceTO.
                            uim.PcConnectFlag = p.Status;
                            uim.InvalidateProperty("PCConnectDevices");                            
                        }
                    }
                    else if (p.Device == XmppDeviceType.Mobile && uim.MobileConnectFlag == XmppPresenceType.Offline && p.DeviceResource!=null)
                    {
                       //Online|Offline + Mobile_resource)
                       // (PC + Online) 에 들어 있으면, (Mobile + Online) 나중에 와도 반영 안된다.
                       // 나중에 Mobile Offframe이나오기 때문에 그때 반영이 되기 때문에 무조건 들어 오는 Mobile Online는 전부 반영한다.

                        uim.MobileConnectDevices.Add(p.DeviceResource, p.Status);
                        uim.MobileConnectFlag = p.Status;
                        uim.InvalidateProperty("MobileConnectDevices");                        
                    }
                }
            }
            catch (Exception e)
            {
                Logger.writeError("ChatMessageDispatcher>checkUserConnectedFromChatMessage ex=" + e.Message);
            }

        }

        /// <summary>
        /// The resource string decides the device: containing "_pc_" means PC, containing "_web_"
        /// means Web, and anything else, including a null resource, means Mobile.
        /// </summary>
        private XmppPresenceTO convertChatMessageToXmppPresenceTO(ChatMessageTO cmto)
        {
            XmppPresenceTO p = new XmppPresenceTO();

            p.UserSeq = cmto.from.userSeq;
            p.Status = XmppPresenceType.Online;
            p.DeviceResource = cmto.resource;
            if (cmto.resource != null && cmto.resource.Contains("_pc_"))
            {
                p.Device = XmppDeviceType.PC;
            }
            else if (cmto.resource != null && cmto.resource.Contains("_web_"))
            {
                p.Device = XmppDeviceType.Web;
            }
            else
            {
                p.Device = XmppDeviceType.Mobile;
            }
            return p;
        }
        #endregion

        #region Presence Process(서버 Presence 수신)

        /// <summary>
        /// An available presence whose Show is away maps to Away, any other available presence maps
        /// to Online, and every other presence type maps to Offline. A missing resource gives
        /// Device All, which changeUserConnected ignores.
        /// </summary>
        private XmppPresenceTO convertPresenceToXmppPresenceTO(Presence pre)
        {
            XmppPresenceTO p = new XmppPresenceTO();
            p.UserSeq = pre.From.User;

            //다른 그룹사에 있는 같은 사람까지 처리하기 때문에 UserSeq로 해야 한다.

            if (pre.Type == agsXMPP.protocol.client.PresenceType.available)
            {
                if (pre.Show == ShowType.away)
                {
                    p.Status = XmppPresenceType.Away;
                }
                else
                {
                    p.Status = XmppPresenceType.Online;
                }
            }
            else
            {
                p.Status = XmppPresenceType.Offline;
            }


            if (pre.From.Resource != null)
            {
                p.DeviceResource = pre.From.Resource;
                if (pre.From.Resource.Contains("_pc_"))
                {
                    p.Device = XmppDeviceType.PC;
                }
                else if (pre.From.Resource.Contains("_web_"))
                {
                    p.Device = XmppDeviceType.Web;
                }
                else
                {
                    p.Device = XmppDeviceType.Mobile;
                }
            }
            else
            {
                p.Device = XmppDeviceType.All;
            }
            return p;
        }

        public void dispatchPresence(agsXMPP.protocol.client.Presence pre)
        {
            XmppPresenceTO p = convertPresenceToXmppPresenceTO(pre);

            // The lookup uses the user part of the sender JID. Users not found in the map are only
            // logged.
            UserInfoModel uim = (UserInfoModel)UsersInfoMap.Instance().usersInfoMap[p.UserSeq];
           

            if (uim != null)
            {
                //Rep인 경우 rep와 모든 연관시킨다. 그리고 대화창 찾아서 뿌려주자
                string repId = uim.RepId;
                // Scans the whole map and applies the presence to every entry with the same RepId,
                // including the user that was looked up.
                foreach (DictionaryEntry kv in UsersInfoMap.Instance().usersInfoMap)
                {
                    UserInfoModel uim_each = (UserInfoModel)kv.Value;

                    if (repId.Equals(uim_each.RepId))
                    {
                       //Rep와 같을 때 다른 회사일 경우에도 UI를 변경해줘야 한다.                     
                        changeUserConnected(p, uim_each);
                    }
                }                
            }
            else
            {
                Logger.writeWarn("ChatMessageDispatch/dispatchPresence not UserInfo UserSeq=" + p.UserSeq);                
            }                       
        }

        private void changeUserConnected(XmppPresenceTO presenceTO, UserInfoModel uim) 
        {
            // Web and All presences change nothing here; PC and mobile each keep their own
            // resource table and flag.
            if (presenceTO.Device == XmppDeviceType.PC)
            {
                uim.PcConnectFlag = checkDeviceConnected(presenceTO.Status, uim.PCConnectDevices, presenceTO.DeviceResource, uim.PcConnectFlag);
                uim.InvalidateProperty("PCConnectDevices");
            }
            else if (presenceTO.Device == XmppDeviceType.Mobile)
            {
                uim.MobileConnectFlag = checkDeviceConnected(presenceTO.Status, uim.MobileConnectDevices, presenceTO.DeviceResource, uim.MobileConnectFlag);
                uim.InvalidateProperty("MobileConnectDevices");
            }
        }

        /// <summary>
        /// Connect에 Offline이 있으면 Offline 아니면 기존 상태 반환
        /// </summary>
        /// <returns></returns>
        private XmppPresenceType checkDeviceConnected(XmppPresenceType status, Hashtable devices, string resource, XmppPresenceType currentStatus)
        {
            // Online or Away stores the resource's status and returns that status as the device
            // flag. Offline removes the resource and returns Offline only when no resource
            // remains; otherwise it returns the previous flag. Example: PC resources A and B are
            // online and A goes offline, so B remains and the flag is unchanged; when B then goes
            // offline the table is empty and the result is Offline.
            try
            {
                if (status == XmppPresenceType.Online || status == XmppPresenceType.Away)
                {
                    // The Hashtable indexer returns null for a missing key, so a new resource is
                    // added and a known one is overwritten.
                    if (devices[resource] == null)
                    {
                        devices.Add(resource, status);
                    }
                    else
                    {
                        devices[resource] = status;
                    }
                    return status;
                }
                else
                {                    
                    devices.Remove(resource);
                    
                    if (devices.Count == 0) // 다 없어지면 Offline
                    {
                        return status;
                    }
                    else //device가 남아있으면 기존 상태 반환
                    {
                        return currentStatus;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.writeError("ChatMessageDispatcher/checkDeviceConnected Exception "+e.Message
                                   +", status="+status+", devices="+devices+", resource="+resource+", currentStatus="+currentStatus);
                // On any exception, such as a null resource key, the error is logged and the flag
                // stays as it was.
                return currentStatus;
            }
        }
        #endregion

    }
}
