/*
 * Drives the recent-chat list page. It asks a ChatWorker for pages of chats, converts each reply
 * with ChatListModel.ConvertFromTO, and keeps the items in one CompositeCollection that is bound
 * as the page list's ItemsSource. An initial load or a refresh starts again at page 0, while a
 * More request appends the next page; the server's lastPage flag and an in-flight flag guard More
 * requests. Live chat events move a matching item to the top, leave and remove calls edit items in
 * place, and search refills the same collection. Loading, search, leave and remove paths then set
 * the parent page's empty-content view.
 */
using GroupOffice.Chat.Worker;
using GroupOffice.Common;
using GroupOffice.Chat.Model;
using GroupOffice.Chat.TransObject;
using System;
using GroupOffice.Util;
using System.Windows.Data;
using GroupOffice.Chat.Data;
using GroupOffice.Config;
using GroupOffice.Define;

namespace GroupOffice.Chat
{
    class RecentChatController
    {
        /// <summary>
        /// Page size sent with every request. MoreChatList also uses it as its threshold, so a list
        /// holding fewer than 30 items never asks for a next page.
        /// </summary>
        private const int LIST_COUNT = 30;

        private RecentChatPage mParent;
        
        /// <summary>
        /// Worker of the latest GetRecentChatList call. Each call replaces it, so destroy only
        /// reaches the most recent one.
        /// </summary>
        private ChatWorker mChatWorker;

        /// <summary>
        /// The collection bound as the list's ItemsSource. Refresh and search clear and refill this
        /// same instance, while an initial load swaps in a new one.
        /// </summary>
        private CompositeCollection _lastChatListData;

        /// <summary>
        /// Zero-based page index sent to the server. A More request increments it before sending,
        /// and the error handlers step it back, so a failed More retries the same page.
        /// </summary>
        private int page = 0;


        /// <summary>
        /// True while a More request is outstanding. MoreChatList skips while it is set, and the
        /// reply handler's finally block clears it on any outcome.
        /// </summary>
        private bool IsMoreRequesting = false;

        /// <summary>
        /// The server's lastPage value kept as a string. Only the exact text "true" stops More
        /// requests, and the initial empty value lets them through.
        /// </summary>
        private string lastPage = "";

        public RecentChatController(RecentChatPage page)
        {
            this.mParent = page;
        }

        /// <summary>
        /// Asks the current worker to clear its reply handlers; it does nothing before the first
        /// list request has created a worker.
        /// </summary>
        public void destroy()
        {
            if (mChatWorker != null)
                mChatWorker.ClearCommandCompleteDelegate();
        }

        /**
         * 대화방목록
         */
        public void GetRecentChatList(ChatListRequestType type)
        {

            // 다음페이지를 가져올때 마지막 페이지 이면 리턴
            if (type == ChatListRequestType.More && lastPage.Equals("true"))
            {
                return;
            }

            // Example: after InIt and two More calls, page is 2. A Reflash sets it back to 0 and
            // reloads only the first 30 items.
            if (type == ChatListRequestType.InIt || type == ChatListRequestType.Reflash)
            {
                page = 0;
            }
            else
            {
                page += 1;
            }

            if (type == ChatListRequestType.More)
            {
                IsMoreRequesting = true;
            }

            // The handler below captures type, so each reply is applied according to the request
            // that produced it.
            mChatWorker = new ChatWorker();
            mChatWorker.CommandComplete += delegate (CommandResultTO obj) {
                try
                {
                    CommandResultTO cmdResult = obj;
                    // Two result levels are checked: first the worker's outcome, then the code
                    // inside the ChatListTO payload. Either failure becomes a GOException. A
                    // payload that is not a ChatListTO leaves transObject null, and the next line
                    // then ends in the general catch.
                    if (!cmdResult.code.Equals(GOExCode.SUCCESS)) throw new GOException(cmdResult.code, cmdResult.message);
                    ChatListTO transObject = cmdResult.obj as ChatListTO;
                    if (!transObject.code.Equals(GOExCode.SUCCESS)) throw new GOException(transObject.code, transObject.message);


                    // 마지막 페이지 유무 확인
                    lastPage = transObject.page.lastPage;

                    if (type == ChatListRequestType.InIt)
                    {
                        // 전체 대화방 목록의 CompositeCollection
                        ChatListModel model = ChatListModel.ConvertFromTO(transObject);

                        _lastChatListData = model.Children;

                        // Items must be empty before ItemsSource is assigned, because WPF rejects
                        // setting ItemsSource while the Items collection holds entries.
                        mParent._lastChatList.Items.Clear();
                        mParent._lastChatList.ItemsSource = _lastChatListData;
                    }
                    else if (type == ChatListRequestType.Reflash)
                    {

                        ChatListModel chatList = ChatListModel.ConvertFromTO(transObject);
                        // 전체 대화방 목록의 CompositeCollection
                        if (_lastChatListData == null)
                        {
                            // A refresh that arrives before any initial load creates and binds the
                            // collection here.
                            _lastChatListData = new CompositeCollection();
                            mParent._lastChatList.ItemsSource = _lastChatListData;
                        }
                        else
                        {
                            // Clearing the existing instance keeps the same bound collection, so
                            // the list needs no rebinding.
                            this._lastChatListData.Clear();
                        }


                        foreach (Object chatItem in chatList.Children)
                        {
                            this._lastChatListData.Add(chatItem);
                        }


                        // 대화방 목록에서 2선택시 전부다 눌림으로 보여져서
                        mParent._lastChatList.Items.Refresh();
                       
                    }
                    else if (type == ChatListRequestType.More)
                    {
                        // Appends the next page after the loaded items. It relies on an earlier
                        // load having created _lastChatListData.
                        ChatListModel chatList = ChatListModel.ConvertFromTO(transObject);
                        foreach (Object chatItem in chatList.Children)
                        {
                            this._lastChatListData.Add(chatItem);
                        }
                    }

                    mParent._LoadingLayer.Visibility = System.Windows.Visibility.Hidden;

                    // The empty view follows the bound collection: it is shown when nothing is
                    // loaded and hidden otherwise.
                    if (_lastChatListData == null || _lastChatListData.Count == 0)
                    {
                        mParent.EmptyContentView.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        mParent.EmptyContentView.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
                catch (GOException ex)
                {
                    Logger.writeError("RecentChatPage/GetRecentChatList GOException code=" + ex.GoCode + " ChatListRequestType=" + type + " ", ex.GoMessage, ex.StackTrace);
                    // Undoes the increment made before the request, so the next More asks for the
                    // same page again. InIt and Reflash already reset page to 0.
                    if (type == ChatListRequestType.More) page -= 1;
                    GOMsgBox.Show(Properties.Resources.MSG_ERR_WORKFLOW, null);
                }
                catch (Exception ex)
                {
                    Logger.writeError("RecentChatPage/GetRecentChatList Exception ChatListRequestType=" + type + " ", ex.Message, ex.StackTrace);
                    if (type == ChatListRequestType.More) page -= 1;
                    GOMsgBox.Show(Properties.Resources.MSG_ERR_WORKFLOW, null);
                }
                finally
                {
                    // Runs on every reply, including InIt and Reflash replies, so the flag is
                    // cleared whatever the request type was.
                    IsMoreRequesting = false;
                }
            };


            mChatWorker.GetRecentChatListCommand(LIST_COUNT.ToString(), page.ToString());
        }

        /// <summary>
        /// Loads the next page only when a list exists, holds at least LIST_COUNT items and no More
        /// request is pending. Example: with 30 items loaded and nothing pending, page 1 is
        /// requested; with 18 items, nothing happens.
        /// </summary>
        public void MoreChatList()
        {
            // DisplayCount와 같아야 다음페이지가 있겠지
            if (this._lastChatListData != null && this._lastChatListData.Count >= LIST_COUNT && !IsMoreRequesting)
            {
                GetRecentChatList(ChatListRequestType.More);
            }
        }


        /// <summary>
        /// Moves the single or room chat whose seq matches chatSeq to the top. It updates the
        /// item's last message and time and shows the unread marker when isNew. Only the first
        /// match moves, and the method returns right after, so removing inside the loop never skips
        /// an index. Other chat types and unmatched seqs leave the list unchanged, and no item is
        /// added. Example: a match at index 5 is removed and reinserted at 0, and items 0 to 4
        /// shift down by one.
        /// </summary>
        public void ChatContentNotify(ChatType chatType, string chatSeq, string message, bool isNew)
        {

            // 마지막 채팅 내용은 chatList 에 가지고 있기 때문에 
            //ChatWindow와 chatWindowController가 오프라인일때는 
            //chatListView가 오프라인 상태이고 제거가 되도 진입이 안되기 때문에 chatWindow  가 null 라서 확인할 방법이 없다? -.-a 

            if (_lastChatListData == null || _lastChatListData.Count == 0) return;
            for (int i = 0; i < _lastChatListData.Count; i++)
            {
                if (chatType == ChatType.single)
                {
                    // Exact type comparison, so a subclass of ChatSingleItem would not match here.
                    if (_lastChatListData[i].GetType() == typeof(ChatSingleItem) && ((ChatSingleItem)_lastChatListData[i]).buddySeq.Equals(chatSeq))
                    {
                        ChatSingleItem uItem = _lastChatListData[i] as ChatSingleItem;
                        _lastChatListData.RemoveAt(i);
                        uItem.message = message;
                        // The displayed time is recomputed from the current creation time, not
                        // taken from the incoming message.
                        uItem.createdTime = TimeUtil.GetSocialTime(TimeUtil.GetCreateTime());
                        if (isNew) uItem.unReadCountVisibility = System.Windows.Visibility.Visible;
                        _lastChatListData.Insert(0, uItem);
                        return;
                    }
                }
                else if (chatType == ChatType.room)
                {
                    if (_lastChatListData[i].GetType() == typeof(ChatRoomItem) && ((ChatRoomItem)_lastChatListData[i]).roomSeq.Equals(chatSeq))
                    {
                        ChatRoomItem uItem = _lastChatListData[i] as ChatRoomItem;
                        _lastChatListData.RemoveAt(i);
                        uItem.message = message;
                        uItem.createdTime = TimeUtil.GetSocialTime(TimeUtil.GetCreateTime());
                        if (isNew) uItem.unReadCountVisibility = System.Windows.Visibility.Visible;
                        _lastChatListData.Insert(0, uItem);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns buddySeq, roomSeq or pubsubSeq for the three known item types, matched by exact
        /// type. Any other object gives an empty string.
        /// </summary>
        private string GetChatSeqByItemModel(Object item)
        {
            string ret = "";

            if (item.GetType() == typeof(ChatSingleItem))
            {
                ret = ((ChatSingleItem)item).buddySeq;
            }
            if (item.GetType() == typeof(ChatRoomItem))
            {
                ret = ((ChatRoomItem)item).roomSeq;
            }
            if (item.GetType() == typeof(ChatPubItem))
            {
                ret = ((ChatPubItem)item).pubsubSeq;
            }

            return ret;
        }

        /**
	 * 0명됐을 때 최근 대화목록에 대화방이 남아있는 버그 수정을 위해
	 * 서버에서 푸쉬가 당장 오지않고 텀이 있어서 임의로 나감 상태로 표시함
	 */
        public void LeaveChatListView(string chatSeq)
        {
            // Only the first room with this roomSeq is marked. The item stays in the list, and
            // other item types are skipped.
            for (int i = 0; i < _lastChatListData.Count; i++)
            {
                if (_lastChatListData[i].GetType() == typeof(ChatRoomItem) && ((ChatRoomItem)_lastChatListData[i]).roomSeq.Equals(chatSeq))
                {
                    ChatRoomItem uItem = _lastChatListData[i] as ChatRoomItem;
                    uItem.joinYn = "N";
                    break;
                }
            }
            RefreshList();
        }

        /**
         * 대화방 리스트에서 삭제
         * @param chatSeq
         */
        public void RemoveChatListView(string chatSeq)
        {
            // Removes the first item of any of the three known types whose seq matches, then
            // refreshes. An unmatched seq changes nothing.
            for (int i = 0; i < _lastChatListData.Count; i++)
            {
                if (GetChatSeqByItemModel(_lastChatListData[i]).Equals(chatSeq))
                {
                    _lastChatListData.RemoveAt(i);
                    break;
                }
            }
            RefreshList();
        }

        /// <summary>
        /// Refreshes the view and sets the empty view from the view's own item count, not from the
        /// collection.
        /// </summary>
        private void RefreshList()
        {
            mParent._lastChatList.Items.Refresh();

            if (mParent._lastChatList.Items.Count == 0)
            {
                mParent.EmptyContentView.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                mParent.EmptyContentView.Visibility = System.Windows.Visibility.Hidden;
            }
        }


        public void SearchChatList(string keyword)
        {
            // A local worker that shadows the field, so destroy does not clear its handler.
            ChatWorker mChatWorker = new ChatWorker();
            mChatWorker.CommandComplete += delegate (CommandResultTO obj) {
                CommandResultTO cmdResult = obj;

                // Only the worker's outcome code is checked here, and the payload is cast directly
                // to ChatListTO.
                if (cmdResult.code.Equals(GOExCode.SUCCESS))
                {
                    ChatListModel chatList = ChatListModel.ConvertFromTO((ChatListTO)cmdResult.obj);

                    if (_lastChatListData == null)
                    {
                        _lastChatListData = new CompositeCollection();
                        mParent._lastChatList.ItemsSource = _lastChatListData;
                    }
                    else
                    {
                        this._lastChatListData.Clear();
                    }

                    if (chatList.Children.Count > 0)
                    {
                        foreach (Object chatItem in chatList.Children)
                        {
                            this._lastChatListData.Add(chatItem);
                        }
                    }
                    else
                    {
                        // Only the empty view's text changes here. RefreshList below makes the
                        // view visible because the list is empty.
                        mParent.EmptyContentViewContent.Text = Properties.Resources.LAB_SEARCH_NORESULT; 
                    }

                    mParent._LoadingLayer.Visibility = System.Windows.Visibility.Hidden;
                    RefreshList();
                }
                else
                {
                    GOMsgBox.Show(cmdResult);
                }
            };
            // Search always asks for page 0 with the normal page size, and it leaves page and
            // lastPage as they were.
            mChatWorker.SearchChatListCommand(LIST_COUNT.ToString(), "0", keyword);
        }
    }
}
