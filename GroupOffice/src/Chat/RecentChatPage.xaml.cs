/*
 * Shows the user's recent chats as a list and runs the actions on them: open, rename, delete,
 * leave and view a profile. A RecentChatController does the loading, refreshing, searching, paging
 * and list updates, and the page only forwards user input to it. While the page is loaded it
 * listens to ChatEventHandler notifications. Each list entry is a ChatRoomItem, ChatSingleItem or
 * ChatPubItem, and every action branches on the entry's exact runtime type. Delete and leave
 * requests go through a ChatWorker, whose completion callback tells the controller to update the
 * list.
 */
using GroupOffice.Chat.Model;
using GroupOffice.Chat.TransObject;
using GroupOffice.Chat.Worker;
using GroupOffice.Common.BaseWindow;
using GroupOffice.Common.Control;
using GroupOffice.Config;
using GroupOffice.Main;
using GroupOffice.Member;
using GroupOffice.Util;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GroupOffice.Chat
{
    /// <summary>
    /// 최근 대화방 화면
    /// </summary>
    public partial class RecentChatPage : Page
    {
        private MainPage mMainPage = null;
        private Window mParent = null;
        private RecentChatController chatListController = null;
        /// <summary>
        /// Selection captured at mouse-down, so a double-click opens the entry that was selected
        /// when the button was pressed; it is cleared after each open.
        /// </summary>
        private object previewSelectedItem = null;
        /// <summary>
        /// Search text seen by the previous KeyUp, so keys that do not change the text (arrows,
        /// Shift and so on) cause no reload.
        /// </summary>
        private string beforeSearchText = null;

        public RecentChatPage(Window parent, MainPage page)
        {
            InitializeComponent();

            // The controller must exist before the initial list request below, because
            // InitializeRecentChatListData calls into it.
            chatListController = new RecentChatController(this);
            InitializeRecentChatListData();

            this.mMainPage = page;
            this.mParent = parent;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribed on Loaded and removed on Unloaded so the pair stays balanced; removal
            // works with a new delegate instance because delegates compare equal by target and
            // method.
            ChatEventHandler.Instance().Notify += new ChatEventHandler.EventHandler(ReflashEventNotify);
            ChatEventHandler.Instance().ChatNotify += new ChatEventHandler.ChatContentHandler(chatListController.ChatContentNotify);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            ChatEventHandler.Instance().Notify -= new ChatEventHandler.EventHandler(ReflashEventNotify);
            ChatEventHandler.Instance().ChatNotify -= new ChatEventHandler.ChatContentHandler(chatListController.ChatContentNotify);
        }

        /// <summary>
        /// Releases the controller; this is separate from Unloaded, which only drops the event
        /// subscriptions.
        /// </summary>
        public void DestroyPage()
        {
            if(Logger.isDebug())
            {
                Logger.writeDebug("RecentChatPage/DestroyPage");
            }

            chatListController.destroy();
        }

        #region -Reflash-
        /// <summary>
        /// 최근 대화방  데이타 초기화
        /// </summary>
        private void InitializeRecentChatListData()
        {
            // InIt asks the controller for the first load, while Reflash below reloads an already
            // shown list.
            chatListController.GetRecentChatList(ChatListRequestType.InIt);
        }

        public void Reflash()
        {
            chatListController.GetRecentChatList(ChatListRequestType.Reflash);
        }

        /// <summary>
        /// Runs when a chat reports it closed: it schedules cleanup of that chat's upload temp
        /// folder and reloads the list.
        /// </summary>
        private void ReflashEventNotify(string chatName)
        {
            Thread t = new Thread(() =>
            {
                // The folder is deleted only after a three-second wait on a separate thread, so
                // the caller is not blocked during the delay.
                Thread.Sleep(3000);

                //임시폴더 삭제
                try
                {
                    //임시폴더 삭제
                    string tempPath = FileUtil.GetApplicationUploadTempPath() + "\\" + chatName;

                    //임시폴더가 존재하면 지운다.
                    if (System.IO.Directory.Exists(tempPath))
                    {
                        DirectoryInfo di = new DirectoryInfo(tempPath);
                        // Read-only files are reset to Normal first, because a recursive Delete
                        // fails on read-only files; this loop covers only files directly inside
                        // the folder.
                        foreach (FileInfo fi in di.GetFiles())
                        {
                            if (fi.IsReadOnly)
                            {
                                fi.Attributes = FileAttributes.Normal;
                            }
                        }

                        di.Delete(true);
                    }
                }
                catch (IOException ioe)
                {
                    // IO and access errors are only logged, so a failed cleanup leaves the folder
                    // in place without stopping the caller.
                    Logger.writeError("ChatWindow Close TempPath Delete Exception ", ioe.Message);
                }
                catch (UnauthorizedAccessException uae)
                {
                    Logger.writeError("ChatWindow Close TempPath Delete Exception ", uae.Message);
                }
            });

            t.Start();

            // The reload runs at once and does not wait for the cleanup thread; a page that is not
            // visible skips the reload.
            if (this.IsVisible)
            {
                Reflash();
            }
        }
        #endregion

        #region -Event-

        #region -[Event] ContextMenu-
        private void _lastChatList_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            previewSelectedItem = _lastChatList.SelectedItem;
        }

        private void _lastChatList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click whose mouse-down found no selection does nothing.
            if (previewSelectedItem == null)
            {
                return;
            }

            OpenChatWindow(previewSelectedItem);

            previewSelectedItem = null;
        }


        /// <summary>
        /// 대화상자 읽지 않은 갯수 리셋
        /// </summary>
        /// <param name="item"></param>
        private void resetChatRoomReadCountItem(object item)
        {
            int unReadCnt = 0;
            // Exact type checks, so other subtypes of ChatBaseItem are not handled.
            if (item.GetType() == typeof(ChatRoomItem) || item.GetType() == typeof(ChatSingleItem) || item.GetType() == typeof(ChatPubItem))
            {
                ChatBaseItem chatBaseItem = item as ChatBaseItem;
                // unReadCount is a string: "3" hides the badge and then lowers the main count by
                // 3; "0" hides the badge but subtracts nothing; a value that fails to parse leaves
                // the badge and TryParse sets unReadCnt to 0.
                if (int.TryParse(chatBaseItem.unReadCount, out unReadCnt))
                {
                    chatBaseItem.unReadCountVisibility = Visibility.Collapsed;
                }
            }

            if(unReadCnt > 0)
            {
                mMainPage.DecreaseChatNewCount(unReadCnt);
            }
        }

        /// <summary>
        /// 대화상자 윈도우 인자 만들기
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private ChatWindowArg GetChatWindowArg(object item)
        {
            ChatWindowArg arg = new ChatWindowArg();
            arg.openType = ChatWindow.ChatWindowOpenType.USER;
            arg.parent = mParent;

            if(item.GetType() == typeof(GroupOffice.Chat.Model.ChatRoomItem))
            {
                GroupOffice.Chat.Model.ChatRoomItem chatRoomItem = item as GroupOffice.Chat.Model.ChatRoomItem;

                arg.chatType = GroupOffice.Define.ChatType.room;
                arg.chatSeq = chatRoomItem.roomSeq;
                arg.userId = chatRoomItem.userSeq;
            }
            else if(item.GetType() == typeof(GroupOffice.Chat.Model.ChatSingleItem))
            {
                GroupOffice.Chat.Model.ChatSingleItem chatSingleItem = item as GroupOffice.Chat.Model.ChatSingleItem;

                arg.chatType = GroupOffice.Define.ChatType.single;
                arg.chatSeq = chatSingleItem.buddySeq;
                arg.userId = chatSingleItem.userSeq;
            }
            else if(item.GetType() == typeof(ChatPubItem))
            {
                GroupOffice.Chat.Model.ChatPubItem chatPubsubItem = item as GroupOffice.Chat.Model.ChatPubItem;

                arg.chatType = GroupOffice.Define.ChatType.pubsub;
                arg.chatSeq = chatPubsubItem.pubsubSeq;
                arg.userId = chatPubsubItem.userSeq;
                arg.pubsubUserSeq = chatPubsubItem.sendUserSeq;
            }

            return arg;
        }

        private void OpenChatWindow(object item)
        {
            if (item == null)
            {
                return;
            }

            // The unread count is reset before the window opens, so it happens even if the window
            // for this chat is already open.
            resetChatRoomReadCountItem(item);

            ChatWindowArg arg = GetChatWindowArg(item);

            // The window name is built from chat type, chat id and user id, so each chat maps to
            // one window name.
            BaseWindow.ShowActiveSingleWindow(typeof(ChatWindow), ChatWindowManager.GetChatWindowUniqueName(arg.chatType, arg.chatSeq, arg.userId), arg);
        }

        private void _deleteButton_Click(object sender, RoutedEventArgs e)
        {
            RemoveRecentChatItem(((Button)sender).Tag);
        }

        private void RemoveRecentChatItem(object item)
        {
            // The removal goes ahead only after the user confirms with OK.
            if (((GOMsgBox.Show(Properties.Resources.LAB_ALIM, Properties.Resources.ALERT_SINGLECHAT_DELETE, MsgBoxButtonType.OKCANCEL, null)).Value))
            {
                RemoveChat(item);
            }
        }

        /// <summary>
        /// Deletes a chat's history on the server and, on success, removes the entry from the list
        /// and closes that chat's window.
        /// </summary>
        private void RemoveChat(object item)
        {
            GroupOffice.Define.ChatType chatType = GroupOffice.Define.ChatType.single;
            string chatSeq = string.Empty;  
            string userSeq = string.Empty;

            if (item.GetType() == typeof(ChatSingleItem))
            {
                ChatSingleItem chatSingleItem = item as ChatSingleItem;

                chatSeq = chatSingleItem.buddySeq;
                chatType = GroupOffice.Define.ChatType.single;
                userSeq = chatSingleItem.userSeq;
            }
            else if (item.GetType() == typeof(ChatRoomItem))
            {
                ChatRoomItem chatRoomItem = item as ChatRoomItem;
                chatSeq = chatRoomItem.roomSeq;
                chatType = GroupOffice.Define.ChatType.room;
                userSeq = chatRoomItem.userSeq;
            }
            else if (item.GetType() == typeof(ChatPubItem))
            {
                ChatPubItem chatPubsubItem = item as ChatPubItem;
                chatSeq = chatPubsubItem.pubsubSeq;
                chatType = GroupOffice.Define.ChatType.pubsub;
                userSeq = chatPubsubItem.userSeq;
            }
            else
            {
                // Entries of any other type return here without sending a request.
                return;
            }

            ChatWorker chatWorker = new ChatWorker();


            chatWorker.CommandComplete += (GroupOffice.Common.CommandResultTO result) =>
            {
                var cto = result;

                // There are two checks: cto.code is the result of the command itself, and
                // resultObj.code is the server's answer for the removal; each failure shows its
                // own message.
                if (cto.code.Equals(GroupOffice.Common.GOExCode.SUCCESS))
                {
                    RemoveChatHistoryTO resultObj = cto.obj as RemoveChatHistoryTO;

                    if (resultObj.code.Equals(GroupOffice.Common.GOExCode.SUCCESS))
                    {
                        // The list entry is removed by chatSeq alone, and ChatWindowManager gets
                        // type, id and user to find the open window.
                        chatListController.RemoveChatListView(chatSeq);

                        ChatWindowManager.CloseChatWindow(chatType, chatSeq, userSeq);
                    }
                    else
                    {
                        GroupOffice.Config.GOMsgBox.Show(resultObj, null);
                    }
                }
                else
                {
                    GOMsgBox.Show(cto, null);
                }
            };

            chatWorker.ChatRemoveCommand(chatSeq, chatType, userSeq);
        }

        /// <summary>
        /// Shows DeleteChatAlert. With the delete option checked it does a full RemoveChat;
        /// otherwise it only leaves the room and marks the entry through LeaveChatListView. Cancel
        /// does nothing.
        /// </summary>
        private void LeaveRoom(object item)
        {
            DeleteChatAlert deleteChatAlertDialog = new DeleteChatAlert();

            if (deleteChatAlertDialog.ShowDialog().Value)
            {
                if (deleteChatAlertDialog.GetDeleteChecked())
                {
                    RemoveChat(item);
                }
                else
                {
                    // The leave path reads roomSeq and userSeq, so it expects a ChatRoomItem.
                    GroupOffice.Chat.Model.ChatRoomItem cri = item as GroupOffice.Chat.Model.ChatRoomItem;

                    ChatWorker chatWorker = new ChatWorker();
                    chatWorker.CommandComplete += (GroupOffice.Common.CommandResultTO result) =>
                    {
                        GroupOffice.Common.CommandResultTO cto = result;
                        if (cto.code.Equals(GroupOffice.Common.GOExCode.SUCCESS))
                        {
                            chatListController.LeaveChatListView(cri.roomSeq);
                        }
                        else
                        {
                            GOMsgBox.Show(cto, null);
                        }
                    };
                    chatWorker.RoomLeaveCommand(cri.roomSeq, cri.userSeq);
                }
            }
        }
        #endregion

        #region -[Event] _lastChatList-

        /// <summary>
        /// Builds the context menu for the selected entry's type just before it opens. Menu entries
        /// receive their data through Tag by position, so the order of items in the XAML menus must
        /// match these indexes.
        /// </summary>
        private void _lastChatList_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_lastChatList.SelectedItem == null)
            {
                return;
            }

            ContextMenu contextMenu = null;

            if(_lastChatList.SelectedItem.GetType() == typeof(ChatSingleItem))
            {
                ChatSingleItem item = _lastChatList.SelectedItem as ChatSingleItem;

                // The first entry's Tag is the buddy id, not the item, so its handler must read
                // Tag as an id, as OpenProfile_Click does.
                contextMenu = _lastChatList.Resources["SingleContextMenu"] as ContextMenu;

                ((MenuItem)contextMenu.Items[0]).Tag = item.buddySeq;
                ((MenuItem)contextMenu.Items[1]).Tag = item;
                ((MenuItem)contextMenu.Items[2]).Tag = item;
                ((MenuItem)contextMenu.Items[3]).Tag = item;
                
                _lastChatList.ContextMenu = contextMenu;
            }
            else if (_lastChatList.SelectedItem.GetType() == typeof(ChatRoomItem))
            {
                ChatRoomItem item = _lastChatList.SelectedItem as ChatRoomItem;

                // joinYn "N" (any case) selects the two-entry LeaveRoomContextMenu; any other
                // value selects the three-entry RoomContextMenu.
                if (item.joinYn.ToUpper().Equals("N"))
                {
                    contextMenu = _lastChatList.Resources["LeaveRoomContextMenu"] as ContextMenu;

                    ((MenuItem)contextMenu.Items[0]).Tag = item;
                    ((MenuItem)contextMenu.Items[1]).Tag = item;
                }
                else
                {
                    contextMenu = _lastChatList.Resources["RoomContextMenu"] as ContextMenu;

                    ((MenuItem)contextMenu.Items[0]).Tag = item;
                    ((MenuItem)contextMenu.Items[1]).Tag = item;
                    ((MenuItem)contextMenu.Items[2]).Tag = item;
                }

                _lastChatList.ContextMenu = contextMenu;
            }
            else if(_lastChatList.SelectedItem.GetType() == typeof(ChatPubItem))
            {
                ChatPubItem item = _lastChatList.SelectedItem as ChatPubItem;

                contextMenu = _lastChatList.Resources["PunSubContextMenu"] as ContextMenu;
                ((MenuItem)contextMenu.Items[0]).Tag = item.sendUserSeq;
                ((MenuItem)contextMenu.Items[1]).Tag = item;
                ((MenuItem)contextMenu.Items[2]).Tag = item;
                ((MenuItem)contextMenu.Items[3]).Tag = item;

                _lastChatList.ContextMenu = contextMenu;
            }

            // The selection is cleared after the menu is built, because the handlers read their
            // entry from Tag and not from the selection.
            _lastChatList.UnselectAll();
        }

        private void OpenChatWindow_Click(object sender, RoutedEventArgs e)
        {
            OpenChatWindow(((MenuItem)sender).Tag);

            _lastChatList.UnselectAll();
        }

        private void ReNameChatRoom_Click(object sender, RoutedEventArgs e)
        {
            string originName = string.Empty;
            // Only single chats and rooms can be renamed; a pubsub Tag falls through and opens no
            // dialog.
            if(((MenuItem)sender).Tag.GetType() == typeof(ChatSingleItem))
            {
                ChatSingleItem item = (ChatSingleItem)((MenuItem)sender).Tag;
                originName = item.originChatRoomName;
                // The dialog gets the name without local changes plus the user id and chat id
                // (buddySeq for a single chat, roomSeq for a room).
                ReNameRoomDialog rrsd = new ReNameRoomDialog(originName, item.userSeq, item.buddySeq, GroupOffice.Define.ChatType.single);
                rrsd.ShowDialog();
            }
            else if(((MenuItem)sender).Tag.GetType() == typeof(ChatRoomItem))
            {
                ChatRoomItem item = (ChatRoomItem)((MenuItem)sender).Tag;
                originName = item.originChatRoomName;
                ReNameRoomDialog rrsd = new ReNameRoomDialog(originName, item.userSeq, item.roomSeq, GroupOffice.Define.ChatType.room);
                rrsd.ShowDialog();
            }
        }

        private void OpenProfile_Click(object sender, RoutedEventArgs e)
        {
            // Tag holds a plain id here, and it is used both as the window's unique name and as
            // its only argument.
            string userSeq = ((MenuItem)sender).Tag.ToString();
            string[] args = new string[] { userSeq };
            BaseWindow.ShowActiveSingleWindow(typeof(IndividualProfileWindow), userSeq, args);
        }

        private void RemoveRecentChatItem_Click(object sender, RoutedEventArgs e)
        {
            RemoveRecentChatItem(((MenuItem)sender).Tag);
            _lastChatList.UnselectAll();
        }

        private void LeaveRoom_Click(object sender, RoutedEventArgs e)
        {
            LeaveRoom(((MenuItem)sender).Tag);
            _lastChatList.UnselectAll();
        }

        private void _lastChatList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Reaching the bottom of the list asks the controller for the next page of chats.
            if (ControlUtil.IsListBoxBottomPosition(_lastChatList))
            {
                chatListController.MoreChatList();
            }
        }

        private void _lastChatList_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            // The menu is dropped when it closes, so the next right-click builds a fresh one, and
            // a right-click with no selection shows none.
            _lastChatList.ContextMenu = null;
        }

        private void _lastChatList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            //Enter키 입력시 대화방 열기
            if (e.Key == Key.Enter && _lastChatList != null)
            {
                OpenChatWindow(_lastChatList.SelectedItem);
            }
        }
        #endregion

        #region -[Event] Search-
        private void _SearchButton_Click(object sender, RoutedEventArgs e)
        {
            Search();
        }

        private void _SearchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter is ignored while the loading layer is visible, so a second search cannot start
            // while one is still in progress.
            if (e.Key == Key.Enter && !_LoadingLayer.IsVisible)
            {
                Search();
            }
        }

        private void Search()
        {
            // The loading layer is shown here but not hidden by this class.
            _LoadingLayer.Visibility = Visibility.Visible;

            // Empty text reloads the full recent list instead of searching; any other text goes to
            // the controller's search.
            if (_SearchTextBox.Text == null || _SearchTextBox.Text.Count() == 0)
            {
                chatListController.GetRecentChatList(ChatListRequestType.Reflash);
            }
            else
            {
                chatListController.SearchChatList(_SearchTextBox.Text);
            }
        }

        private void _SearchTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Keys that did not change the text return here, before the empty-text check.
            if (beforeSearchText == _SearchTextBox.Text)
            {
                return;
            }

            // Clearing the box by keyboard reloads the full list; a non-empty text waits for Enter
            // or the search button.
            if (_SearchTextBox.Text == null || _SearchTextBox.Text.Count() == 0)
            {
                _LoadingLayer.Visibility = Visibility.Visible;

                chatListController.GetRecentChatList(ChatListRequestType.Reflash);
            }

            beforeSearchText = _SearchTextBox.Text;
        }

        private void _SearchTextBox_TextChangeEvent(object sender, TextChangedEventArgs e)
        {
            // This handler also asks for a reload when StringUtil.isEmpty reports the text empty,
            // including changes not made by the keyboard, so a keyboard clear reaches the
            // controller here and in KeyUp.
            if(StringUtil.isEmpty(_SearchTextBox.Text))
            {
                chatListController.GetRecentChatList(ChatListRequestType.Reflash);
            }
        }
        #endregion

        #endregion
    }
}
