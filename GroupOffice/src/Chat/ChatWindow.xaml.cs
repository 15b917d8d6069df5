/*
 * A chat window for one-to-one, room and pubsub chats. OnBaseWindowParams takes either a
 * ChatNewWindowArg, which creates a new room from chosen members without a ChatSeq, or a
 * ChatWindowArg for an existing chat. From it, the window sets the chat type, title and acting
 * user id and registers an identity built from type, ChatSeq and user. After loading, the helper
 * objects created in the constructor do the work (history, members, read confirmation, menu,
 * sending and search), and this class routes UI events and incoming chat and presence messages to
 * them. ChatConfirmManager sends read confirmations, and ChatContextMenuManager shows or hides
 * menu items for a ChatContextMenuType.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GroupOffice.AttachFile;
using GroupOffice.attchFile;
using GroupOffice.Chat.Controller;
using GroupOffice.Chat.Model;
using GroupOffice.Chat.TransObject;
using GroupOffice.Chat.Worker;
using GroupOffice.Common;
using GroupOffice.Common.BaseWindow;
using GroupOffice.Config;
using GroupOffice.Define;
using GroupOffice.ImageViewer;
using GroupOffice.ImageViewer.Entity;
using GroupOffice.Member;
using GroupOffice.Organization.Model;
using GroupOffice.Main;
using Res = GroupOffice.Properties.Resources;
using GroupOffice.Util;

namespace GroupOffice.Chat
{
    /// <summary>
    /// 대화창 (1:1, 그룹, 알림톡)
    /// </summary>
    public partial class ChatWindow : BaseWindow
    {
        public enum ChatWindowOpenType
        {
            USER,
            EVENT
        }

        /// <summary>
        /// Set as the window's DataContext in the constructor, so XAML bindings such as ChatTitle
        /// read from it.
        /// </summary>
        public ChatWindowDataContext mDataCtx { get; set; }
        public ChatHistoryController chatHistoryController { get; set; }
        public ChatMemberMgt ChatMemberManager { get; set; }
        public ChatConfirmManager ConfirmManager { get; set; }
        public ChatContextMenuManager ChatContextMenuManager { get; set; }
        /// <summary>
        /// The newest message from others that arrived while the window was inactive; it is
        /// confirmed and cleared on the next activation.
        /// </summary>
        public string mRecvChatMessageId { get; set; }
        /// <summary>
        /// Set when the user leaves or is kicked out; while it is true, text and file sends are
        /// ignored.
        /// </summary>
        public bool IsLeaveRoom { get; set; }
        /// <summary>
        /// Rich text bubble viewers that are resized when the window size changes; each entry must
        /// be a RichTextViewer.
        /// </summary>
        public List<DependencyObject> bubbleRichTextVeiwser { get; set; }

        private ChatWindowArg mArg;
        /// <summary>
        /// The user id the chat acts for. It defaults to the user's own id and can be replaced by
        /// mArg.userId or SetCompanyName; sends, history and confirmations all pass it.
        /// </summary>
        private string mChatUserSeq;
        private SendMessageMgt mSendMessageMgt;
        private ChatHistorySearchController mSearchController;

        public ChatWindow()
        {
            InitializeComponent();

            mDataCtx = new ChatWindowDataContext();
            DataContext = mDataCtx;
            bubbleRichTextVeiwser = new List<DependencyObject>();
            // Each helper receives this window and reaches its controls and mDataCtx through it.
            chatHistoryController = new ChatHistoryController(this);
            ChatMemberManager = new ChatMemberMgt(this);
            ConfirmManager = new ChatConfirmManager(this);
            ChatContextMenuManager = new ChatContextMenuManager(this);
            mSendMessageMgt = new SendMessageMgt(this);
            mSearchController = new ChatHistorySearchController(this);
        }

        /// <summary>
        /// The argument type decides between a new room and an existing chat.
        /// </summary>
        protected override void OnBaseWindowParams(object args)
        {
            Window parent = null;
            if (args is ChatNewWindowArg)
            {
                ChatNewWindowArg newArg = (ChatNewWindowArg)args;
                parent = newArg.parent;
                // A chat created by inviting members is always a room and has no ChatSeq until its
                // first message creates it; the chosen members are kept as pre-members.
                mDataCtx.mChatType = ChatType.room;
                mChatUserSeq = ApplicationCommonData.data.My.UserId;
                ChatMemberManager.mPreChatMembers = newArg.members;
                // At this point the identity is built with an empty ChatSeq;
                // UpdateCreateRoomChatWindow rebuilds it once the room exists.
                SetChatWindowIdentity();
            }
            else
            {
                // Any argument that is neither of the two types throws InvalidCastException here.
                mArg = (ChatWindowArg)args;
                parent = mArg.parent;
                mDataCtx.mChatType = mArg.chatType;
                mDataCtx.ChatSeq = mArg.chatSeq;
                // The title and the room label start as the same name.
                mDataCtx.ChatTitle = mDataCtx.RoomLabel = mArg.name;
                mDataCtx.MemberImage = mArg.thumbNailPath;
                // Example: an empty mArg.userId gives the user's own id, while "u7" gives "u7".
                mChatUserSeq = StringUtil.isEmpty(mArg.userId) ? ApplicationCommonData.data.My.UserId : mArg.userId;
                SetChatWindowIdentity();
            }

            // 300 wide for one-to-one chats and 440 for rooms and pubsub; the width is set before
            // positioning, so the helper uses the final width.
            Width = (mDataCtx.mChatType == ChatType.single) ? 300 : 440;
            if (parent != null)
            {
                ChatWinodwPositionHelper.SetChatWindowBesideParentWindow(parent, this);
            }
            // The base class runs after the type, identity and width are in place.
            base.OnBaseWindowParams(args);
        }

        private void SetChatWindowIdentity()
        {
            // The identity depends on ChatSeq, so it must be rebuilt whenever ChatSeq changes; Tag
            // keeps the same string, which the image viewer receives.
            string identity = ChatWindowManager.GetChatWindowUniqueName(mDataCtx.mChatType, mDataCtx.ChatSeq, mChatUserSeq);
            SetWindowIdentityValue(this.GetType(), identity);
            Tag = identity;
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Template parts exist only after loading, so base initialization runs here rather
            // than in the constructor.
            initializeBaseWindow();
            this.Icon = ImageUtil.IconToBitmapFram(Res.icon32);

            // Pubsub chats are read-only: input is disabled and the pubsub menu is used. Rooms get
            // no menu type here.
            if (mDataCtx.mChatType == ChatType.pubsub)
            {
                _InputGrid.IsEnabled = false;
                ChatContextMenuManager.SetChatContextMenuType(ChatContextMenuType.TYPE_PUBSUB);
            }
            else if (mDataCtx.mChatType == ChatType.single)
            {
                ChatContextMenuManager.SetChatContextMenuType(ChatContextMenuType.TYPE_SINGLE_FIRST);
            }

            if (mDataCtx.mChatType != ChatType.pubsub)
            {
                // Pubsub chats have no member list.
                ChatMemberManager.InitializeChatMemberList();
            }
            if (mDataCtx.ChatTitle == null)
            {
                mDataCtx.ChatTitle = mDataCtx.RoomLabel;
            }
            // mArg is null for a new room, so the type test fails and history is loaded. When a
            // received pubsub message opened the window, only that message is added; otherwise the
            // full history for the acting user is loaded.
            if (mArg is ChatPubsubRecvArg && ((ChatPubsubRecvArg)mArg).chatMessage != null)
            {
                chatHistoryController.AddPubsubMessageOnNew(((ChatPubsubRecvArg)mArg).chatMessage as ChatMessageTO);
            }
            else
            {
                chatHistoryController.InitializeChatHistory(GetChatUserSeq());
            }
            _MessageTextBox.Focus();
        }

        protected override void SetOnTitleLeft(ContentPresenter presenter)
        {
            // Bound to ChatTitle, so renames and member-count changes update the title bar through
            // the data context.
            TextBlock title = new TextBlock();
            title.SetBinding(TextBlock.TextProperty, "ChatTitle");
            presenter.Content = title;
        }

        private void BaseWindow_Activated(object sender, EventArgs e)
        {
            // Sends the confirmation that ChatMessageEvent deferred while the window was inactive,
            // then clears it so it is sent only once.
            if (!StringUtil.isEmpty(mRecvChatMessageId))
            {
                ConfirmManager.confirmChatMessage(mRecvChatMessageId);
                mRecvChatMessageId = null;
            }
        }

        // 창 크기가 바뀌면 말풍선 폭을 다시 맞춘다
        private void BaseWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Every registered viewer recomputes its width against this window; an entry of any
            // other type makes the cast throw.
            foreach (DependencyObject d in bubbleRichTextVeiwser)
            {
                ((Common.Control.RichTextViewer)d).ReSetWidth(d, this);
            }
        }

        private void BaseWindow_Closing(object sender, CancelEventArgs e)
        {
            // The question is asked only while send or download work is in progress; answering no
            // cancels the close.
            if (mSendMessageMgt.isWorkingProcess())
            {
                if (!GOMsgBox.Show(Res.LAB_ALIM, Res.ALERT_EXIST_ATTACH_WORK, MsgBoxButtonType.YESNO, this).Value)
                {
                    e.Cancel = true;
                    return;
                }
            }
            // Runs for every close that is not cancelled, even when nothing is working.
            mSendMessageMgt.CancelAllWorkinProcess();
        }

        private void BaseWindow_Closed(object sender, EventArgs e)
        {
            // Helpers are released first, then the recent chat list is notified with the type name
            // followed by ChatSeq, e.g. room and "123" give "room123".
            chatHistoryController.DestroyMgt();
            ChatMemberManager.DestroyMgt();
            // 최근 대화 목록 갱신 + 이 대화의 업로드 임시 폴더 삭제 (RecentChatPage.ReflashEventNotify)
            ChatEventHandler.Instance().notyReflashRecentChatPage(mDataCtx.mChatType + mDataCtx.ChatSeq);
        }

        #region 외부에서 호출
        public string GetChatUserSeq()
        {
            return mChatUserSeq;
        }

        /// <summary>
        /// Also replaces the acting user id, so later sends, history requests and confirmations use
        /// userId.
        /// </summary>
        public void SetCompanyName(string companyName, string userId)
        {
            mDataCtx.CompanyName = companyName;
            mChatUserSeq = userId;
        }

        public void SetLiveChatWindow()
        {
            IsLeaveRoom = false;
            _InputGrid.IsEnabled = true;
            // A room without ChatSeq still gets the first-time menu with no history items; once it
            // has a ChatSeq it gets the full room menu.
            ChatContextMenuManager.SetChatContextMenuType(StringUtil.isEmpty(mDataCtx.ChatSeq) ? ChatContextMenuType.TYPE_MULTI_FIRST : ChatContextMenuType.TYPE_MULTION);
        }

        public void SetLeaveChatWindow()
        {
            // TYPE_MULTIOFF leaves only search, files and images visible, so the user can still
            // read history but cannot invite, rename, change push or leave again.
            IsLeaveRoom = true;
            _InputGrid.IsEnabled = false;
            ChatContextMenuManager.SetChatContextMenuType(ChatContextMenuType.TYPE_MULTIOFF);
        }

        public void SetSearchMode(bool flag)
        {
            // Search mode and the input area are never visible together.
            _SearchModeGrid.Visibility = flag ? Visibility.Visible : Visibility.Collapsed;
            _InputGrid.Visibility = flag ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// 첫 메시지로 대화방이 만들어짐
        /// </summary>
        public void UpdateCreateRoomChatWindow(string chatSeq)
        {
            // Order matters: the new ChatSeq first, then the identity so the window is registered
            // under the room, then the live menu, which now sees a non-empty ChatSeq and picks
            // TYPE_MULTION.
            mDataCtx.ChatSeq = chatSeq;
            SetChatWindowIdentity();
            SetLiveChatWindow();
        }

        public void ChatMessageEvent(ChatMessageTO cmto)
        {
            // A message counts as the user's own when its sender belongs to the user's group
            // company; a missing sender counts as someone else. The type is upper-cased before
            // comparison, so TYPE_CHAT is matched regardless of case.
            bool isMine = cmto.from != null && ApplicationCommonData.data.GroupCompany.ExistGroupInUser(cmto.from.userSeq);
            bool isChat = ChatMessageTO.TYPE_CHAT.Equals(cmto.type.ToUpper());
            if (isChat && isMine)
            {
                // An echo of the user's own chat message updates the status of the pending sent
                // bubble before the message is added.
                chatHistoryController.UpdateChatStatus(cmto);
            }
            // Every message is added to the history, including types other than chat.
            chatHistoryController.AddChatMessage(cmto);
            // Chat messages from others are confirmed at once while the window is active;
            // otherwise only the newest id is kept, and it is confirmed on activation.
            if (isChat && !isMine)
            {
                if (IsActive)
                {
                    ConfirmManager.confirmChatMessage(cmto.messageId);
                }
                else
                {
                    mRecvChatMessageId = cmto.messageId;
                }
            }
        }

        public void ChatPresenceEnvent(ChatMessageTO cmto)
        {
            // The member list is updated before the presence line is added; a kick-out whose
            // target belongs to the user's group puts the window into the leave state.
            ChatMemberManager.ProcChatMessageTO(cmto);
            chatHistoryController.AddPresenceMessage(cmto);
            if (ChatMessageTO.SUBTYPE_ROOMKICKOUT.Equals(cmto.subtype.ToUpper()) && ApplicationCommonData.data.GroupCompany.ExistGroupInUser(cmto.to))
            {
                SetLeaveChatWindow();
            }
        }
        #endregion

        #region 메시지 전송
        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            SendTextMessage();
        }

        private void MessageTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter with no modifier sends; marking it handled keeps a newline out of the box,
            // while Enter with a modifier reaches the text box.
            if (e.Key == Key.Enter && Keyboard.Modifiers == ModifierKeys.None)
            {
                SendTextMessage();
                e.Handled = true;
            }
        }

        private void SendTextMessage()
        {
            string msg = _MessageTextBox.Text;
            // A blank or whitespace-only message, or the leave state, leaves the text untouched;
            // otherwise the untrimmed text is queued.
            if (StringUtil.isEmpty(msg.Trim()) || IsLeaveRoom)
            {
                return;
            }
            // The message is queued rather than sent directly, and the box is cleared right after
            // queuing.
            mSendMessageMgt.SendMessageEnQueue(msg, GetChatUserSeq());
            _MessageTextBox.Clear();
        }

        private void EmoticonButton_Click(object sender, RoutedEventArgs e)
        {
            // Themes are loaded on the first open only; selecting index 0 fires SelectionChanged,
            // which loads that theme's emoticons.
            if (_EmoticonThemeList.ItemsSource == null)
            {
                _EmoticonThemeList.ItemsSource = ImageLoader.LoadTheme();
                _EmoticonThemeList.SelectedIndex = 0;
            }
            _EmoticonPopup.IsOpen = true;
        }

        private void EmoticonThemeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An index of -1 means the selection was cleared, so the emoticon list is left as it
            // is.
            if (_EmoticonThemeList.SelectedIndex >= 0)
            {
                _EmoticonList.ItemsSource = ImageLoader.LoadEmoticon(_EmoticonThemeList.SelectedIndex);
            }
        }

        private void EmoticonList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            EmoticonItem item = _EmoticonList.SelectedItem as EmoticonItem;
            if (item != null)
            {
                // The emoticon is sent as its name through the same queue as text; clearing the
                // selection lets the same emoticon be clicked again.
                mSendMessageMgt.SendMessageEnQueue(item.emoticonName, GetChatUserSeq());
                _EmoticonList.SelectedItem = null;
                _EmoticonPopup.IsOpen = false;
            }
        }

        private void AttachButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Multiselect = true;
            if (dlg.ShowDialog(this) == true)
            {
                SendFiles(dlg.FileNames);
            }
        }

        private void SendFiles(string[] paths)
        {
            // Left rooms and pubsub chats accept no files, whether picked in the dialog or
            // dropped.
            if (IsLeaveRoom || mDataCtx.mChatType == ChatType.pubsub)
            {
                return;
            }
            string missfiles = "";
            // A result other than 1 shows the refused files in one message box; each file is then
            // checked again and only files that pass are queued. Example: with three files of
            // which one is too large, there is one message box and two uploads.
            if (SendMessageMgt.ValidAttachFileSize(paths, ref missfiles) != 1)
            {
                GOMsgBox.Show(missfiles, this);
            }
            foreach (string path in paths)
            {
                if (SendMessageMgt.ValidAttachFileSize(path))
                {
                    mSendMessageMgt.SendFileEnQueue(path, GetChatUserSeq());
                }
            }
        }

        private void BaseWindow_Drop(object sender, DragEventArgs e)
        {
            // Checked in order: a single person, then a list of people, then dropped files.
            if (e.Data.GetDataPresent(typeof(OrgaPersonViewModel)))
            {
                // 부서도 이 형식으로 오므로 사용자만 초대한다
                OrgaPersonViewModel person = e.Data.GetData(typeof(OrgaPersonViewModel)) as OrgaPersonViewModel;
                if (person != null)
                    ChatMemberManager.InvitedChatMemberFromDrop(person);
            }
            else if (e.Data.GetDataPresent(typeof(List<OrgaPersonViewModel>)))
            {
                // A dropped selection of several people is invited in one call.
                ChatMemberManager.InvitedChatMemberFromDrop((List<OrgaPersonViewModel>)e.Data.GetData(typeof(List<OrgaPersonViewModel>)));
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                SendFiles((string[])e.Data.GetData(DataFormats.FileDrop));
            }
        }

        private void FailMessage_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            // The context menu opens at the failure button on a left click.
            btn.ContextMenu.PlacementTarget = btn;
            btn.ContextMenu.IsOpen = true;
        }

        private void RetryMessage_Click(object sender, RoutedEventArgs e)
        {
            // The menu item's Tag holds the failed bubble: if it has an upload file, the file is
            // retried by path, otherwise the text is retried, under the same cid in both cases.
            RightTextSpeech rts = ((MenuItem)sender).Tag as RightTextSpeech;
            if (rts.uploadFile != null)
            {
                mSendMessageMgt.RetrySendFileEnQueue(rts.cid, rts.uploadFile.attFilePath, GetChatUserSeq());
            }
            else
            {
                mSendMessageMgt.RetrySendMessageEnQueue(rts.cid, rts.message, GetChatUserSeq());
            }
        }

        private void RemoveFailMessage_Click(object sender, RoutedEventArgs e)
        {
            // The failed bubble is removed from history by its cid.
            chatHistoryController.RemoveSendFailMessage(((RightTextSpeech)((MenuItem)sender).Tag).cid);
        }
        #endregion

        #region 파일
        private ChatHistoryFileEntity GetFileEntity(object bubble, out FileDownType type)
        {
            // A right bubble is the user's own upload and a left bubble a received file; the
            // returned type tells the download queue which one it is.
            type = (bubble is RightTextSpeech) ? FileDownType.UPFILE : FileDownType.DOWNFILE;
            return (bubble is RightTextSpeech) ? ((RightTextSpeech)bubble).uploadFile : ((LeftTextSpeech)bubble).uploadFile;
        }

        private void FileName_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BubbleBase bubble = ((FrameworkElement)sender).Tag as BubbleBase;
            FileDownType type;
            ChatHistoryFileEntity file = GetFileEntity(bubble, out type);
            // Deleted files do nothing; a file that already exists locally is opened with its
            // associated program, and anything else is downloaded.
            if (file.uploadStatus == FileDownUploadStatus.Deleted)
            {
                return;
            }
            if (!StringUtil.isEmpty(file.attFilePath) && System.IO.File.Exists(file.attFilePath))
            {
                System.Diagnostics.Process.Start(file.attFilePath);
            }
            else
            {
                mSendMessageMgt.DownloadFileEnQueue(file.attId, bubble.messageId, file.attName, type);
            }
        }

        private void FileSaveAs_Click(object sender, RoutedEventArgs e)
        {
            BubbleBase bubble = ((FrameworkElement)sender).Tag as BubbleBase;
            FileDownType type;
            ChatHistoryFileEntity file = GetFileEntity(bubble, out type);
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            // The dialog suggests the attachment's name; for a deleted file the dialog is never
            // shown.
            dlg.FileName = file.attName;
            if (file.uploadStatus != FileDownUploadStatus.Deleted && dlg.ShowDialog(this) == true)
            {
                mSendMessageMgt.DownloadAsFileEnQueue(file.attId, bubble.messageId, dlg.FileName, type);
            }
        }

        private void FileCancel_Click(object sender, RoutedEventArgs e)
        {
            BubbleBase bubble = ((FrameworkElement)sender).Tag as BubbleBase;
            RightTextSpeech rts = bubble as RightTextSpeech;
            // An own bubble that is still uploading cancels the upload by cid; every other case
            // cancels the download by messageId.
            if (rts != null && rts.SendState == SendMessageStatus.Uploading)
            {
                mSendMessageMgt.SendFileCancel(rts.cid);
            }
            else
            {
                mSendMessageMgt.DownFileCancel(bubble.messageId);
            }
        }

        private void FileImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BubbleBase bubble = ((FrameworkElement)sender).Tag as BubbleBase;
            int idx = 0;
            // idx receives the clicked image's position in the filtered list, and a null messageId
            // is passed as "". The viewer opens only if there is at least one image.
            List<ImageViewerItem> images = chatHistoryController.FilterImageItems(bubble.messageId ?? "", ref idx);
            if (images.Count > 0)
            {
                new ImageViewerWindowManager().ShowImageViewerWindow(this, images, idx, mDataCtx.mChatType, Tag as string, mDataCtx.ChatTitle, GetChatUserSeq());
            }
        }
        #endregion

        #region 대화 내역
        private void PreChatHistory_Click(object sender, RoutedEventArgs e)
        {
            // Loads older history for the acting user.
            chatHistoryController.MoreChatHistory(GetChatUserSeq());
        }

        private void NextChatHistory_Click(object sender, RoutedEventArgs e)
        {
            NextChatHistory next = ((Button)sender).Tag as NextChatHistory;
            // A "search" source pages through search results; any other source pages through the
            // ranged history.
            if ("search".Equals(next.source))
            {
                mSearchController.GetNextPage();
            }
            else
            {
                chatHistoryController.RangeChatHistoryNextPage(GetChatUserSeq());
            }
        }

        private void HiddenChatGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Hides the notice and scrolls the history to the newest message.
            _HiddenChatGrid.Visibility = Visibility.Collapsed;
            ControlUtil.GetScrollVeiwerFromTreeView(_chatHistory).ScrollToEnd();
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            mSearchController.SearchHistory(_SearchTextBox.Text);
        }

        private void SearchTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                mSearchController.SearchHistory(_SearchTextBox.Text);
            }
        }

        private void SearchClose_Click(object sender, RoutedEventArgs e)
        {
            // Only hides the search layers; the search text is kept.
            _SearchContentLayer.Visibility = Visibility.Collapsed;
            SearchResultEmptyContentView.Visibility = Visibility.Collapsed;
            _SearchBar.Visibility = Visibility.Collapsed;
        }

        private void SearchResult_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SearchResult sr = ((FrameworkElement)sender).Tag as SearchResult;
            _SearchContentLayer.Visibility = Visibility.Collapsed;
            // Loads history centered on the chosen message.
            chatHistoryController.RangeChatHistory(ChatHistoryRangeArrow.center, sr.messageId, GetChatUserSeq());
        }

        private void SearchModeBack_Click(object sender, RoutedEventArgs e)
        {
            // Leaving search mode reloads history from the newest messages.
            chatHistoryController.InitializeChatHistory(GetChatUserSeq());
        }
        #endregion

        #region 메뉴
        private void MenuButton_Click(object sender, RoutedEventArgs e)
        {
            _MenuButton.ContextMenu.PlacementTarget = _MenuButton;
            _MenuButton.ContextMenu.IsOpen = true;
        }

        private void MenuInvite_Click(object sender, RoutedEventArgs e)
        {
            // The dialog starts with the current members; nothing happens if it is cancelled or if
            // no selected entry has isConCreate false.
            GroupWindow gw = new GroupWindow(ChatMemberManager.GetCurrentChatMemberList());
            if (gw.ShowDialog() != true || !gw.mDataCtx.SelectedGroupCollection.Any(m => !m.isConCreate))
            {
                return;
            }
            // In a one-to-one chat, inviting opens a separate new room window with the combined
            // members and leaves this chat unchanged. A room without ChatSeq only adds
            // pre-members, and an existing room invites through the server.
            if (mDataCtx.mChatType == ChatType.single)
            {
                ChatNewWindowArg chatArg = new ChatNewWindowArg();
                chatArg.parent = this;
                chatArg.members = ChatMemberManager.GetChatMembersFromGroupWindow(gw);
                ShowActiveSingleWindow(typeof(ChatWindow), null, chatArg);
            }
            else if (StringUtil.isEmpty(mDataCtx.ChatSeq))
            {
                ChatMemberManager.GetChatMembersFromGroupWindowAddPreChatMembers(gw);
            }
            else
            {
                ChatMemberManager.InvitedRoomMember(gw);
            }
        }

        private void MenuRename_Click(object sender, RoutedEventArgs e)
        {
            // An unnamed room passes "" as its current name.
            ReNameRoomDialog dlg = new ReNameRoomDialog(mDataCtx.RoomLabel ?? "", GetChatUserSeq(), mDataCtx.ChatSeq, mDataCtx.mChatType);
            dlg.Owner = this;
            if (dlg.ShowDialog() == true && !StringUtil.isEmpty(dlg.roomName))
            {
                mDataCtx.RoomLabel = dlg.roomName;
                // For a room the title becomes the member-count label, a space and the name; other
                // chat types show only the name.
                mDataCtx.ChatTitle = (mDataCtx.mChatType == ChatType.room) ? string.Format(Res.LAB_RECENT_MEMBERCOUNT, mDataCtx.MemberCount) + " " + dlg.roomName : dlg.roomName;
            }
        }

        private void MenuPush_Click(object sender, RoutedEventArgs e)
        {
            // Sends the opposite of the current push setting, which toggles it.
            chatHistoryController.SetEachChatAlrimSetting(GetChatUserSeq(), !mDataCtx.PushSetting);
        }

        private void MenuSearch_Click(object sender, RoutedEventArgs e)
        {
            _SearchBar.Visibility = Visibility.Visible;
            _SearchTextBox.Focus();
        }

        private void MenuAttachFiles_Click(object sender, RoutedEventArgs e)
        {
            new AttachFileWindowManager().ShowAttachFileWindow(this, mDataCtx, mDataCtx.ChatTitle, GetChatUserSeq());
        }

        private void MenuAttachImages_Click(object sender, RoutedEventArgs e)
        {
            new AttachImageWindowManager().ShowAttachImageWindow(this, mDataCtx, mDataCtx.ChatTitle, GetChatUserSeq());
        }

        private void MenuSaveChat_Click(object sender, RoutedEventArgs e)
        {
            chatHistoryController.SaveChatHistoryToSqlite();
        }

        private void MenuExport_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "Text|*.txt";
            if (dlg.ShowDialog(this) == true)
            {
                chatHistoryController.SaveChatHistoryFile(dlg.FileName);
            }
        }

        private void MenuLeave_Click(object sender, RoutedEventArgs e)
        {
            // A new worker for each request; on success the window enters the leave state and the
            // recent chat list is refreshed.
            ChatWorker worker = new ChatWorker();
            worker.CommandComplete += delegate (CommandResultTO result)
            {
                if (result.code.Equals(GOExCode.SUCCESS))
                {
                    SetLeaveChatWindow();
                    ChatEventHandler.Instance().notyReflashRecentChatPage(mDataCtx.mChatType + mDataCtx.ChatSeq);
                }
                else
                {
                    GOMsgBox.Show(result, this);
                }
            };
            worker.RoomLeaveCommand(mDataCtx.ChatSeq, GetChatUserSeq());
        }

        private void Kickout_Click(object sender, RoutedEventArgs e)
        {
            ChatMemberModelItem item = ((MenuItem)sender).Tag as ChatMemberModelItem;
            // In a left room, or a room not yet created, the member is only removed from the local
            // pre-member list and no request is sent.
            if (IsLeaveRoom || StringUtil.isEmpty(mDataCtx.ChatSeq))
            {
                ChatMemberManager.RemovePreChatMemberByView(item.memberSeq);
                return;
            }
            ChatWorker worker = new ChatWorker();
            worker.CommandComplete += delegate (CommandResultTO result)
            {
                if (!result.code.Equals(GOExCode.SUCCESS))
                {
                    GOMsgBox.Show(result, this);
                }
            };
            // Only a failure is shown here; success changes nothing in this handler.
            worker.RoomKickoutCommand(mDataCtx.ChatSeq, GetChatUserSeq(), item.memberSeq);
        }
        #endregion
    }

    /// <summary>
    /// 읽음 확인: 대화창에서 본 마지막 메시지까지 읽음 처리
    /// </summary>
    public class ChatConfirmManager
    {
        private ChatWindow mChatWindow;

        public ChatConfirmManager(ChatWindow cw)
        {
            mChatWindow = cw;
        }

        public void confirmChatMessage(string messageId)
        {
            // Both the message id and ChatSeq are required, so a room that has not been created
            // yet sends no confirmation.
            if (StringUtil.isEmpty(messageId) || StringUtil.isEmpty(mChatWindow.mDataCtx.ChatSeq))
            {
                return;
            }
            ChatWorker worker = new ChatWorker();
            worker.CommandComplete += delegate (CommandResultTO result)
            {
                if (result.code.Equals(GOExCode.SUCCESS))
                {
                    // After a successful confirmation the taskbar notice is updated.
                    TaskBarNotiEventHandler.Instance().MyNewUpdateEvent(null);
                }
                else
                {
                    Logger.writeError("ChatConfirmManager/confirmChatMessage code=", result.code, ", message=", result.message);
                }
            };
            // The chat type and acting user id go with the confirmation.
            worker.ChatConfirmCommand(mChatWindow.mDataCtx.ChatSeq, messageId, mChatWindow.mDataCtx.mChatType, mChatWindow.GetChatUserSeq());
        }
    }

    /// <summary>
    /// 대화창 메뉴 구성 (대화 종류와 상태에 따라)
    /// </summary>
    public class ChatContextMenuManager
    {
        private ChatWindow mChatWindow;

        public ChatContextMenuManager(ChatWindow cw)
        {
            mChatWindow = cw;
        }

        /// <summary>
        /// hasHistory is false only for the two FIRST types, which have no history yet.
        /// </summary>
        public void SetChatContextMenuType(ChatContextMenuType type)
        {
            bool single = type == ChatContextMenuType.TYPE_SINGLE || type == ChatContextMenuType.TYPE_SINGLE_FIRST;
            bool roomOn = type == ChatContextMenuType.TYPE_MULTION;
            bool hasHistory = type != ChatContextMenuType.TYPE_MULTI_FIRST && type != ChatContextMenuType.TYPE_SINGLE_FIRST;

            // Examples: TYPE_SINGLE_FIRST and TYPE_MULTI_FIRST show only invite; TYPE_SINGLE shows
            // everything except leave; TYPE_MULTION shows every item; TYPE_MULTIOFF and
            // TYPE_PUBSUB show only search, files and images.
            mChatWindow._MenuInvite.Visibility = (single || roomOn || type == ChatContextMenuType.TYPE_MULTI_FIRST) ? Visibility.Visible : Visibility.Collapsed;
            mChatWindow._MenuRename.Visibility = ((type == ChatContextMenuType.TYPE_SINGLE) || roomOn) ? Visibility.Visible : Visibility.Collapsed;
            mChatWindow._MenuPush.Visibility = ((type == ChatContextMenuType.TYPE_SINGLE) || roomOn) ? Visibility.Visible : Visibility.Collapsed;
            mChatWindow._MenuLeave.Visibility = roomOn ? Visibility.Visible : Visibility.Collapsed;
            mChatWindow._MenuSearch.Visibility = hasHistory ? Visibility.Visible : Visibility.Collapsed;
            mChatWindow._MenuAttachFiles.Visibility = hasHistory ? Visibility.Visible : Visibility.Collapsed;
            mChatWindow._MenuAttachImages.Visibility = hasHistory ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
