/*
 * Drives a chat window's message list, which is one CompositeCollection bound to the window's
 * history control. That collection holds message bubbles, TimeLine rows, NotyLine notices and
 * paging markers. History comes through ChatWorker requests: an initial page, older pages
 * prepended at the top, and ranged pages for search jumps and downward paging. Each request
 * completes in a callback that converts the response with ChatHistoryModel and appends or inserts
 * the items, while live messages that arrive before the first page are queued and replayed. Unsent
 * messages are reloaded through ChatSqliteTask, and send, upload, download and confirm updates go
 * to a ChatStatusChanger that works on the same collection. Scroll positions are restored by
 * one-shot timers that queue work on the window's dispatcher, and the list can be exported as
 * text, passed to a save dialog or filtered into image viewer items.
 */
using GroupOffice.Chat.Model;
using GroupOffice.Chat.TransObject;
using GroupOffice.Chat.Worker;
using GroupOffice.Chat.Data;
using GroupOffice.Util;
using GroupOffice.Properties;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Threading;
using GroupOffice.Define;
using GroupOffice.Common;
using GroupOffice.ImageViewer.Entity;
using System.Linq;
using GroupOffice.Common.Sqlite;
using GroupOffice.Config;
using GroupOffice.Common.Server;
using GroupOffice.SaveChat.Model;

namespace GroupOffice.Chat.Controller
{
    /// <summary>
    /// Chat History에 대한 Class
    /// View를 초기화, 갱신한다.
    /// </summary>
    public class ChatHistoryController : IChatHistoryController
    {
        /// <summary>
        /// Page size of the first history request; it is also passed to
        /// ChatHistoryModel.convertModelFromTO when that first page is converted.
        /// </summary>
        public const int INIT_CHATHISTORY_COUNT = 15;
        /// <summary>
        /// Page size for MoreChatHistory and RangeChatHistory, sent to the worker and passed to the
        /// converters as well.
        /// </summary>
        public const int MORE_CHATHISTORY_COUNT = 15;

        /// <summary>
        /// The single item list shown by the window, bound as ItemsSource in the constructor and
        /// handed to ChatStatusChanger. It mixes bubble types, TimeLine, NotyLine, PreChatHistory
        /// and NextChatHistory objects, so each lookup in this class compares the exact runtime
        /// type before casting; subclasses are not matched by these GetType comparisons.
        /// </summary>
        private System.Windows.Data.CompositeCollection _chatHistoryData = new System.Windows.Data.CompositeCollection();

        private ChatWindow mChatWindow;
        /// <summary>
        /// Receives the same collection instance, so the status updates it makes act on the items
        /// this class adds.
        /// </summary>
        private ChatStatusChanger mStatusChanger;

        /// <summary>
        /// Set by a centre-arrow range request and cleared by a successful initial load. While it
        /// is set, AddChatMessage only previews live messages in the hidden-chat grid instead of
        /// adding them.
        /// </summary>
        private bool _isSearchMode;

        /// <summary>
        /// Live messages that arrive before the first history page is in place. The
        /// InitializeChatHistory callback drains them in arrival order.
        /// </summary>
        private Queue<ChatMessageTO> PreInitRecvMessage = new Queue<ChatMessageTO>();
        /// <summary>
        /// Gate for AddChatMessage. It is set when the first page has been added, when there is no
        /// ChatSeq to load, or by AddPubsubMessageOnNew.
        /// </summary>
        private bool IsInitChatHistory;

        /// <summary>
        /// A new ChatWorker is created for each request and only the latest one is kept here;
        /// DestroyMgt clears this one alone.
        /// </summary>
        private ChatWorker mChatWorker;

        /// <summary>
        /// Holds the one-shot timer started by AddTailAfterScrollToBottom so that its callback can
        /// dispose it; a newer call overwrites the field.
        /// </summary>
        private System.Threading.Timer timer;

        public ChatHistoryController(ChatWindow cw)
        {
            this.mChatWindow = cw;
            // Because the binding is made before any data arrives, every later Add, Insert and
            // RemoveAt on the collection reaches the view directly.
            this.mChatWindow._chatHistory.ItemsSource = _chatHistoryData;

            mStatusChanger = new ChatStatusChanger(cw, _chatHistoryData);
        }

        public bool isSearchMode()
        {
            return _isSearchMode;
        }

        /// <summary>
        /// Teardown for the window. It clears the completion delegate of the current worker,
        /// destroys the status changer and empties the list; workers from earlier requests are not
        /// touched.
        /// </summary>
        public void DestroyMgt()
        {
            if (mChatWorker != null)
            {
                mChatWorker.ClearCommandCompleteDelegate();
            }
            if (mStatusChanger != null)
            {
                mStatusChanger.destroy();
            }
            _chatHistoryData.Clear();
        }

        ////////////////////////////////////////////////////
        /// Chat History Controller
        /// <summary>
        /// Chat History 초기화. 
        /// Chat History를 가져오기 전에 Log의 LogSeq와 입장 회원을 확인해서 View 설정 값을 해준다.
        /// </summary>
        /// <param name="userSeq"></param>
        public void InitializeChatHistory(string userSeq)
        {
            // With no ChatSeq nothing is requested. Marking history as initialised lets
            // AddChatMessage add live messages directly instead of queueing them with nothing to
            // drain the queue.
            if (StringUtil.isEmpty(mChatWindow.mDataCtx.ChatSeq))
            {
                IsInitChatHistory = true;
                return;
            }

            // The loading overlay stays visible until the end of the callback's successful path
            // collapses it.
            mChatWindow._LoadingGrid.Visibility = Visibility.Visible;    
            mChatWorker = new ChatWorker();
            // The outer result code reports the request itself. A GOException carried inside a
            // successful result, or a failure code inside the ChatHistoryTO, shows a message box
            // and closes the window.
            mChatWorker.CommandComplete += obj =>
            {
                CommandResultTO result = obj;
                if (result.code.Equals(GOExCode.SUCCESS))
                {
                    if (result.obj.GetType() == typeof(GOException))
                    {
                        GOMsgBox.Show((GOException)result.obj, mChatWindow);
                        mChatWindow.Close();
                    }
                    else
                    {
                        ChatHistoryTO chto = result.obj as ChatHistoryTO;
                        if (chto.code.Equals(GOExCode.SUCCESS))
                        {
                            if (_chatHistoryData != null)
                            {
                                // Clearing first keeps a repeated initial load from stacking a
                                // second copy of the history.
                                _chatHistoryData.Clear();
                            }
                            // Titles and PushSetting are set from extParameter before any items
                            // are added.
                            setRoomNameAndPushSetting(chto.extParameter);
                            AddTailChatHistory(ChatHistoryModel.convertModelFromTO(chto, mChatWindow.mDataCtx.mChatType, mChatWindow.mDataCtx.ChatSeq, INIT_CHATHISTORY_COUNT, mChatWindow.GetChatUserSeq()));
                            // This flag must be set before the queue is drained, because
                            // AddChatMessage enqueues again while it is false, and the drain loop
                            // would keep taking out and putting back the same message. Queued
                            // messages land after the loaded page, and any already among the last
                            // 31 entries are skipped by checkExistMessage.
                            IsInitChatHistory = true;
                            if (PreInitRecvMessage.Count > 0)
                            {
                                while (PreInitRecvMessage.Count > 0)
                                {
                                    AddChatMessage(PreInitRecvMessage.Dequeue());
                                }
                            }
                            // The newest message id in the response is the last element of
                            // chto.data. An active window confirms it at once; otherwise the id is
                            // stored in the window's mRecvChatMessageId.
                            if (chto.data != null && chto.data.Count > 0)
                            {
                                if (mChatWindow.IsActive)
                                {
                                    mChatWindow.ConfirmManager.confirmChatMessage(chto.data[chto.data.Count - 1].messageId);
                                }
                                else
                                {
                                    this.mChatWindow.mRecvChatMessageId = chto.data[chto.data.Count - 1].messageId;
                                }
                            }
                            // Unsent messages from SQLite are appended after the server history.
                            // Search mode is then cleared so that live messages are added normally
                            // again.
                            GetSendFailMessage();
                            SetSearchMode(false);
                        }
                        else
                        {
                            GOMsgBox.Show(chto, mChatWindow);
                            mChatWindow.Close();
                        }
                        // These steps run after both branches above, including after Close on a
                        // failed ChatHistoryTO. The context menu type is chosen only for single
                        // and room chats, and only when the user has not left the room.
                        if (mChatWindow.mDataCtx.ChatSeq != null && chto.extParameter != null)
                        {
                            if (!mChatWindow.IsLeaveRoom)
                            {
                                if (mChatWindow.mDataCtx.mChatType.Equals(ChatType.single))
                                {
                                    mChatWindow.ChatContextMenuManager.SetChatContextMenuType(ChatContextMenuType.TYPE_SINGLE);
                                }
                                else if (mChatWindow.mDataCtx.mChatType.Equals(ChatType.room))
                                {
                                    mChatWindow.ChatContextMenuManager.SetChatContextMenuType(ChatContextMenuType.TYPE_MULTION);
                                }
                            }
                        }
                        // Jumps to the newest item once the page is in.
                        ScrollViewer sv = ControlUtil.GetScrollVeiwerFromTreeView(mChatWindow._chatHistory);
                        sv.ScrollToEnd();
                        mChatWindow._LoadingGrid.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    GOMsgBox.Show(result, mChatWindow);
                    mChatWindow.Close();
                }
            };
            // An empty from-message id asks for the newest page; MoreChatHistory passes the
            // topmost message id here instead.
            mChatWorker.GetChatHistoryCommand(mChatWindow.mDataCtx.ChatSeq, INIT_CHATHISTORY_COUNT.ToString(), "", userSeq, mChatWindow.mDataCtx.mChatType);
        }

        /// <summary>
        /// Downward paging: the criteria is the bottom-most message id, found by GetLateMessageId,
        /// so the request asks for the messages after it.
        /// </summary>
        public void RangeChatHistoryNextPage(string userSeq)
        {
            //RangeButtom
            RangeChatHistory(ChatHistoryRangeArrow.down, GetLateMessageId(), userSeq);
        }

        /// <summary>
        /// Keeps the controller flag and the window's own search state in step; isSearchMode reads
        /// the flag.
        /// </summary>
        private void SetSearchMode(bool flag)
        {
            _isSearchMode = flag;
            mChatWindow.SetSearchMode(flag);
        }

        /// <summary>
        /// Ranged loads. The centre arrow is a search jump: the list is emptied, search mode is set
        /// and the overlay is shown before the request. The down arrow appends the page after the
        /// current items. The callback collapses the overlay on every outcome, and a successful
        /// response for any other arrow value adds nothing.
        /// </summary>
        public void RangeChatHistory(ChatHistoryRangeArrow arrow, string criteriaMessageId, string userSeq)
        {           
            if (arrow == ChatHistoryRangeArrow.center)
            {
                //search
                mChatWindow._LoadingGrid.Visibility = Visibility.Visible;    
                _chatHistoryData.Clear();
                SetSearchMode(true);
            }
            mChatWorker = new ChatWorker();
            mChatWorker.CommandComplete += new WorkerBase.DelegateCommandComplete(delegate(CommandResultTO obj)
            {
                mChatWindow._LoadingGrid.Visibility = Visibility.Collapsed;
                CommandResultTO result = obj;
                if (result.code.Equals(GOExCode.SUCCESS))
                {
                    if (result.obj.GetType() == typeof(GOException))
                    {
                        GOMsgBox.Show((GOException)result.obj, mChatWindow);
                        mChatWindow.Close();
                    }
                    else
                    {
                        ChatHistoryTO chto = result.obj as ChatHistoryTO;
                        if (chto.code.Equals(GOExCode.SUCCESS))
                        {
                            if (arrow == ChatHistoryRangeArrow.down)
                            {
                                //밑으로 스크롤시 
                                if (_chatHistoryData[_chatHistoryData.Count - 1].GetType() == typeof(NextChatHistory))
                                {
                                    _chatHistoryData.RemoveAt(_chatHistoryData.Count - 1);
                                }
                                // beforeCount is the index where the new page starts, so
                                // MoveScrollPostion keeps the view near the join instead of at the
                                // end. For example, with 40 items before and 15 added, the view
                                // moves to about 40/55 of the scrollable height.
                                int beforeCount = _chatHistoryData.Count;
                                AddTailChatHistoryWithAutoScroll(ChatHistoryModel.convertModelFromRangeTO(chto, mChatWindow.mDataCtx.mChatType, mChatWindow.mDataCtx.ChatSeq, MORE_CHATHISTORY_COUNT, mChatWindow.GetChatUserSeq(), arrow), false);
                                MoveScrollPostion(beforeCount);
                            }
                            else if (arrow == ChatHistoryRangeArrow.center)
                            {
                                //검색
                                int foundIndex = chto.data.FindIndex(data => data.messageId == criteriaMessageId);
                                // The matching message is flagged with isSearchMessage before
                                // conversion, and the response is expected to contain
                                // criteriaMessageId. Scrolling to foundIndex + 1 puts the view
                                // roughly around that message: if it is found at index 7 of 15,
                                // the view moves to 8/15 of the height.
                                chto.data[foundIndex].isSearchMessage = true;
                                AddTailChatHistoryWithAutoScroll(ChatHistoryModel.convertModelFromRangeTO(chto, mChatWindow.mDataCtx.mChatType, mChatWindow.mDataCtx.ChatSeq, MORE_CHATHISTORY_COUNT, mChatWindow.GetChatUserSeq(), arrow), false);
                                MoveScrollPostion(foundIndex + 1);
                            }
                        }
                        else
                        {
                            GOMsgBox.Show(chto, mChatWindow);
                            mChatWindow.Close();
                        }
                    }
                }
                else
                {
                    GOMsgBox.Show(result, mChatWindow);
                    mChatWindow.Close();
                }
            });
            // Requests MORE_CHATHISTORY_COUNT messages from criteriaMessageId in the direction
            // given by arrow.
            mChatWorker.RangeChatHistoryCommand(mChatWindow.mDataCtx.ChatSeq, mChatWindow.mDataCtx.mChatType, arrow, criteriaMessageId, MORE_CHATHISTORY_COUNT, userSeq);
        }

        /// <summary>
        /// Push and title rules. With no extParameter, or when the user has left the room, push is
        /// turned on and the title is kept. A pubsub chat with no room name also turns push on and
        /// returns before the title is touched. Otherwise ChatTitle and RoomLabel take the room
        /// name and PushSetting takes usePush.
        /// </summary>
        private void setRoomNameAndPushSetting(ExtParameter extParameter)
        {
            if (extParameter != null)
            {
                if (!mChatWindow.IsLeaveRoom)
                {
                    if (mChatWindow.mDataCtx.mChatType == ChatType.pubsub)
                    {
                        if (StringUtil.isEmpty(extParameter.chatRoomName))
                        {
                            mChatWindow.mDataCtx.PushSetting = true;
                            return;
                        }
                    }
                    mChatWindow.mDataCtx.ChatTitle = mChatWindow.mDataCtx.RoomLabel = extParameter.chatRoomName;
                    // Room chats get a member-count prefix from the LAB_RECENT_MEMBERCOUNT format,
                    // then a space, then the name. A lone member with a blank name shows
                    // EMPTY_CHAT_ROOM instead: MemberCount "1" with name "" gives the formatted
                    // count, a space and EMPTY_CHAT_ROOM. RoomLabel keeps the bare name.
                    if (mChatWindow.mDataCtx.mChatType == ChatType.room)
                    {
                        string chatTitle = mChatWindow.mDataCtx.RoomLabel;
                        if (mChatWindow.mDataCtx.MemberCount == "1" && string.IsNullOrWhiteSpace(chatTitle))
                        {
                            chatTitle = Resources.EMPTY_CHAT_ROOM;
                        }
                        mChatWindow.mDataCtx.ChatTitle = string.Format(Resources.LAB_RECENT_MEMBERCOUNT, mChatWindow.mDataCtx.MemberCount) + " " + chatTitle;
                    }
                    mChatWindow.mDataCtx.PushSetting = extParameter.usePush;
                }
                else
                {
                    mChatWindow.mDataCtx.PushSetting = true;
                }
            }
            else
            {
                mChatWindow.mDataCtx.PushSetting = true;
            }
        }

        /// <summary>
        /// Sends the per-chat push preference, and is skipped when there is no ChatSeq.
        /// </summary>
        public void SetEachChatAlrimSetting(string userSeq, bool pushSetting)
        {
            if (mChatWindow.mDataCtx.ChatSeq == null || mChatWindow.mDataCtx.ChatSeq.Equals(""))
            {
                //ChatSeq 없는경우
                return;
            }
            mChatWorker = new ChatWorker();
            mChatWorker.CommandComplete += new WorkerBase.DelegateCommandComplete(obj =>
            {
                CommandResultTO result = obj;
                if (result.code.Equals(GOExCode.SUCCESS))
                {
                    // On success the stored PushSetting is flipped rather than set from the
                    // pushSetting argument, so it matches the request only when that argument was
                    // the opposite of the current value.
                    mChatWindow.mDataCtx.PushSetting = !mChatWindow.mDataCtx.PushSetting;
                }
                else
                {
                    GOMsgBox.Show(result, mChatWindow);
                }
            });
            mChatWorker.SetEachChatAlrimSettingCommand(mChatWindow.mDataCtx.ChatSeq, mChatWindow.mDataCtx.mChatType, userSeq, pushSetting);
        }

        /// <summary>
        /// Reads the entries that ChatSqliteTask.GetSendFailMessage returns for this ChatSeq and
        /// chat type. Each one is converted and appended through AddTailChatHistory in the order
        /// returned, each with its own scroll check. A null or empty list adds nothing, and a
        /// failure code is only logged.
        /// </summary>
        private void GetSendFailMessage()
        {
            ChatSqliteTask chatSqliteTask = new ChatSqliteTask();
            chatSqliteTask.delegateTaskComplete += new SqliteTask.TaskComplete(obj =>
            {
                SqliteResultTO sqliteResultTO = obj as SqliteResultTO;
                if (sqliteResultTO.code.Equals(GOExCode.SUCCESS))
                {
                    List<SendMessageEntity> sendMessageList = (List<SendMessageEntity>)sqliteResultTO.obj;
                    if (sendMessageList != null)
                    {
                        if (sendMessageList.Count > 0)
                        {
                            foreach (SendMessageEntity mce in sendMessageList)
                            {
                                AddTailChatHistory(ChatHistoryModel.convertModelFromTO(mce, mChatWindow.mDataCtx.mChatType, mChatWindow.mDataCtx.ChatSeq, mChatWindow.GetChatUserSeq()));
                            }
                        }
                    }
                }
                else
                {
                    Logger.writeError("ChatHistoryMgt/GetSendFailMessage code=", sqliteResultTO.code, ", message=", sqliteResultTO.message);
                }
            });
            if (Logger.isDebug())
            {
                Logger.writeDebug("ChatHistoryMgt/GetSendFailMessage ChatSeq=", mChatWindow.mDataCtx.ChatSeq, ", ChatType=" + mChatWindow.mDataCtx.mChatType);
            }
            chatSqliteTask.GetSendFailMessage(mChatWindow.mDataCtx.ChatSeq, mChatWindow.mDataCtx.mChatType);
        }

        /// <summary>
        /// Returns the messageId of the topmost item that carries one, scanning from index 0.
        /// Bubbles and NotyLine items are read, other item types are passed over, and "" is
        /// returned when none has a non-empty id. MoreChatHistory uses the result as the starting
        /// point of the page it fetches.
        /// </summary>
        private string GetLastMessageId()
        {
            string messageId_First = "";
            for (int i = 0; i < _chatHistoryData.Count; i++)
            {
                if (_chatHistoryData[i].GetType() == typeof(LeftTextSpeech)
                    || _chatHistoryData[i].GetType() == typeof(LeftFileSpeech)
                    || _chatHistoryData[i].GetType() == typeof(LeftEmoticonSpeech)) 
                {
                    messageId_First = ((LeftTextSpeech)(_chatHistoryData[i])).messageId;
                }
                else if (_chatHistoryData[i].GetType() == typeof(RightTextSpeech)
                    || _chatHistoryData[i].GetType() == typeof(RightFileSpeech)
                    || _chatHistoryData[i].GetType() == typeof(RightEmoticonSpeech))
                {
                    messageId_First = ((RightTextSpeech)(_chatHistoryData[i])).messageId;
                }
                else if (_chatHistoryData[i].GetType() == typeof(NotyLine))
                {
                    //들어오고 나감의 경우 하나만 남을 수도 있음
                    messageId_First = ((NotyLine)(_chatHistoryData[i])).messageId;
                }
                // The value carries across iterations, so the loop stops at the first non-empty id
                // it meets, while a null or empty id keeps the scan going.
                if (messageId_First != null && !messageId_First.Equals(""))
                {
                    break;
                }
            }
            return messageId_First;
        }

        /// <summary>
        /// Mirrors GetLastMessageId but scans from the end, so it yields the bottom-most non-empty
        /// messageId; RangeChatHistoryNextPage uses it as the down-arrow criteria.
        /// </summary>
        private string GetLateMessageId()
        {
            string messageId_Late = "";
            for (int i = (_chatHistoryData.Count - 1); i >= 0; i--)
            {
                if (_chatHistoryData[i].GetType() == typeof(LeftTextSpeech)
                    || _chatHistoryData[i].GetType() == typeof(LeftFileSpeech)
                    || _chatHistoryData[i].GetType() == typeof(LeftEmoticonSpeech))
                {
                    messageId_Late = ((LeftTextSpeech)(_chatHistoryData[i])).messageId;
                }
                else if (_chatHistoryData[i].GetType() == typeof(RightTextSpeech)
                    || _chatHistoryData[i].GetType() == typeof(RightFileSpeech)
                    || _chatHistoryData[i].GetType() == typeof(RightEmoticonSpeech))
                {
                    messageId_Late = ((RightTextSpeech)(_chatHistoryData[i])).messageId;
                }
                else if (_chatHistoryData[i].GetType() == typeof(NotyLine))
                {
                    //들어오고 나감의 경우 하나만 남을 수도 있음
                    messageId_Late = ((NotyLine)(_chatHistoryData[i])).messageId;
                }
                if (messageId_Late != null && !messageId_Late.Equals(""))
                {
                    break;
                }
            }
            return messageId_Late;
        }

        /// <summary>
        /// Fetches the page before the topmost message and prepends it through
        /// AddHeaderChatHistory. The previous worker's completion delegate is cleared before the
        /// field is replaced. A failure shows a message box but leaves the window open and the
        /// overlay unchanged.
        /// </summary>
        public void MoreChatHistory(string userSeq)
        {
            string fromMessageId = GetLastMessageId();
            if (mChatWorker != null)
            {
                mChatWorker.ClearCommandCompleteDelegate();
            }
            mChatWorker = new ChatWorker();
            mChatWorker.CommandComplete += obj =>
            {
                CommandResultTO result = obj;
                if (result.code.Equals(GOExCode.SUCCESS))
                {
                    mChatWindow._LoadingGrid.Visibility = Visibility.Collapsed;
                    ChatHistoryTO chto = result.obj as ChatHistoryTO;
                    AddHeaderChatHistory(chto);
                }
                else
                {
                    GOMsgBox.Show(result, mChatWindow);
                }
            };
            // Same command as the initial load, but with MORE_CHATHISTORY_COUNT and the topmost id
            // as the starting message.
            mChatWorker.GetChatHistoryCommand(mChatWindow.mDataCtx.ChatSeq, MORE_CHATHISTORY_COUNT.ToString(), fromMessageId, userSeq, mChatWindow.mDataCtx.mChatType);
        }

        /// <summary>
        /// Presence notices take the normal tail path: items that are not bubbles skip the
        /// duplicate check, and the scroll-or-preview step runs.
        /// </summary>
        public void AddPresenceMessage(ChatMessageTO cmto)
        {
            AddTailChatHistory(ChatHistoryModel.convertChatPresenceModelFromTO(cmto));
        }

        /// <summary>
        /// Prepends an older page. Index 0 is removed on both paths, including an empty page, and
        /// the rest of the method assumes items remain after that removal.
        /// </summary>
        private void AddHeaderChatHistory(ChatHistoryTO chto)
        {
            if (chto.data.Count == 0)
            {
                _chatHistoryData.RemoveAt(0);
                return;
            }

            ChatHistoryModel model = ChatHistoryModel.convertModelFromTO(chto, mChatWindow.mDataCtx.mChatType, mChatWindow.mDataCtx.ChatSeq, MORE_CHATHISTORY_COUNT, mChatWindow.GetChatUserSeq());
            _chatHistoryData.RemoveAt(0);
            // If the new first item is a TimeLine on the same day as the newest message of the
            // fetched page (the last element of chto.data), that TimeLine is dropped before the
            // page is prepended.
            if (_chatHistoryData[0].GetType() == typeof(TimeLine))
            {
                TimeLine t = _chatHistoryData[0] as TimeLine;
                if (TimeUtil.CompareDay(t.createdTime, chto.data[chto.data.Count - 1].createdAt))
                {
                    _chatHistoryData.RemoveAt(0);
                }
            }
            // Inserting at index 0 in reverse keeps the page's order: items A, B, C go in as C,
            // then B, then A, leaving A, B, C at the top.
            for (int i = model.items.Count - 1; i >= 0; i--)
            {
                _chatHistoryData.Insert(0, model.items[i]);
            }
            mChatWindow._chatHistory.Items.Refresh();
            // Moves the view to the share of the list taken by the new page. For example, 15
            // messages in 60 items gives a quarter of the scrollable height, which keeps the
            // previously topmost message near the view.
            MoveScrollPostion(chto.data.Count);
        }

        /// <summary>
        /// Holds the one-shot timer of the latest MoveScrollPostion call so that its callback can
        /// dispose it.
        /// </summary>
        System.Threading.Timer moveTimer;
        /// <summary>
        /// Scrolls to pos as a fraction of the item count, not to an exact item, using offset =
        /// ScrollableHeight × pos / Items.Count; a height of 1200, pos 15 and 60 items give 300. A
        /// one-shot timer fires after 100 ms (period -1 stops it repeating). It queues the scroll
        /// four times at ApplicationIdle priority, 100 ms apart, so later layout passes that change
        /// ScrollableHeight are followed.
        /// </summary>
        private void MoveScrollPostion(int pos)
        {            
            Border border = null;
            ScrollViewer scrollViewer = null;
            double offset = 0;
            try
            {
                // The first visual child is read as a Border and its first child as the
                // ScrollViewer. Errors raised while walking the tree or creating the timer are
                // logged, not rethrown.
                border = VisualTreeHelper.GetChild(mChatWindow._chatHistory, 0) as Border;
                scrollViewer = VisualTreeHelper.GetChild(border, 0) as ScrollViewer;

                moveTimer = new System.Threading.Timer(obj =>
                {
                    for (int i = 0; i <= 3; i++)
                    {
                        mChatWindow.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (System.Action)(() =>
                        {
                            // Computed on the dispatcher each time, so the current height and item
                            // count are used.
                            offset = scrollViewer.ScrollableHeight * ((double)pos / (double)mChatWindow._chatHistory.Items.Count);
                            scrollViewer.ScrollToVerticalOffset(offset);
                        }));
                        Thread.Sleep(100);
                    }
                    moveTimer.Dispose();
                }, null, 100, -1);

            }
            catch (Exception e)
            {
                Logger.writeError(string.Concat(new object[] { "ChatHistoryMgt/MoveScrollPostion Exception border=", border, ", scrollViewer=", scrollViewer, ", offset=", offset, ", ", e.Message }));
            }
        }

        /// <summary>
        /// Duplicate check for incoming bubbles. It looks only at the 31 most recent entries (the
        /// counter counts every item from the end, bubble or not) and compares messageId on bubble
        /// types. A null messageId is never treated as present, so such items are always added.
        /// </summary>
        private bool checkExistMessage(string messageId)
        {
            bool isExist = false;
            if (messageId == null)
            {
                return isExist;
            }
            int maxCheckMessage = 0;
            for(int i =  _chatHistoryData.Count - 1; i >= 0; i--)
            {
                if (maxCheckMessage > 30)
                {
                    break;
                }
                object temp = _chatHistoryData[i];
                if (temp != null)
                {
                    if (temp.GetType() == typeof(RightTextSpeech)
                        || temp.GetType() == typeof(RightFileSpeech)
                        || temp.GetType() == typeof(LeftTextSpeech)
                        || temp.GetType() == typeof(LeftFileSpeech)
                        || temp.GetType() == typeof(RightEmoticonSpeech)
                        || temp.GetType() == typeof(LeftEmoticonSpeech))
                    {
                        if (((BubbleBase)temp).messageId != null)
                        {
                            if (((BubbleBase)temp).messageId.Equals(messageId))
                            {
                                isExist = true;
                                break;
                            }
                        }
                    }
                }
                maxCheckMessage++;
            }
            return isExist;
        }

        /// <summary>
        /// _chatHistoryData에서 전송실패 및 보내고 있는 최초의 인덱스를 찾는 함수 
        /// 보내는 행위여부는 SendState 프로퍼티로 판단
        /// </summary>
        /// <returns></returns>
        private int GetNewMessagePosition()
        {
            // The result defaults to Count, which means append at the end. Walking backwards, the
            // scan covers only a trailing run of RightTextSpeech or RightFileSpeech items. It
            // stops at any other type, at a null item, at an item whose state is Fail,
            // SemiSuccess, Cancel or Success, or at one with an uploadFile. Each Sending or
            // Uploading item in that run moves the position to its own index.
            int position = _chatHistoryData.Count;
            for (int i = _chatHistoryData.Count - 1; i >= 0; i--)
            {
                object obj = _chatHistoryData[i];
                if(obj == null || (!(obj.GetType() == typeof(RightTextSpeech) || obj.GetType() == typeof(RightFileSpeech))))
                {
                    break;
                }

                RightTextSpeech textSpeech = (RightTextSpeech)obj;
                if (textSpeech.SendState == SendMessageStatus.Fail || textSpeech.SendState == SendMessageStatus.SemiSuccess || textSpeech.SendState == SendMessageStatus.Cancel || textSpeech.SendState == SendMessageStatus.Success || textSpeech.uploadFile != null)
                {
                    break;
                }

                if (textSpeech.SendState == SendMessageStatus.Sending || textSpeech.SendState == SendMessageStatus.Uploading)
                {
                    // Example: with 10 items, where items 8 and 9 are own text messages still
                    // Sending and item 7 came from someone else, the result is 8, so a new message
                    // goes in front of the two pending ones.
                    position = i;
                }
            }
            return position;
        }

        /// <summary>
        /// Path for live messages. A TimeLine may first be appended at the very end, then each
        /// bubble not found by checkExistMessage is inserted before the trailing pending own
        /// messages. Items of other types in chm are not added here.
        /// </summary>
        private void AddTailChatHistoryOnNew(ChatHistoryModel chm)
        {
            AddTailTimeLine(chm);

            int itemsCount = 0;

            foreach (object item in chm.items)
            {
                if (item.GetType() == typeof(RightTextSpeech)
                    || item.GetType() == typeof(RightFileSpeech)
                    || item.GetType() == typeof(LeftTextSpeech)
                    || item.GetType() == typeof(LeftFileSpeech)
                    || item.GetType() == typeof(RightEmoticonSpeech)
                    || item.GetType() == typeof(LeftEmoticonSpeech))
                {
                    if (!checkExistMessage(((BubbleBase)item).messageId))
                    {
                        // GetNewMessagePosition is recomputed for each item, so several new
                        // bubbles keep their order, each going just after the one inserted before
                        // it.
                        _chatHistoryData.Insert(GetNewMessagePosition(), item);
                        itemsCount++;
                    }
                }
            }

            // itemsCount counts only the bubbles actually inserted, so a message dropped as a
            // duplicate triggers no scroll or preview.
            AddTailAfterScrollToBottom(chm, itemsCount);
        }

        public void AddTailChatHistory(ChatHistoryModel chm)
        {
            AddTailChatHistoryWithAutoScroll(chm, true);
        }

        /// <summary>
        /// Appends a model at the end. Bubbles already among the last 31 entries are skipped, while
        /// every other item type is always appended. The whole view is refreshed, and the
        /// scroll-or-preview step runs only when isScroll is true; RangeChatHistory passes false
        /// and positions the view itself.
        /// </summary>
        public void AddTailChatHistoryWithAutoScroll(ChatHistoryModel chm, bool isScroll)
        {
            AddTailTimeLine(chm);

            int itemsCount = 0;

            foreach (object item in chm.items)
            {
                if (item.GetType() == typeof(RightTextSpeech)
                    || item.GetType() == typeof(LeftTextSpeech)
                    || item.GetType() == typeof(RightFileSpeech)
                    || item.GetType() == typeof(LeftFileSpeech)
                    || item.GetType() == typeof(RightEmoticonSpeech)
                    || item.GetType() == typeof(LeftEmoticonSpeech))
                {
                    if (!checkExistMessage(((BubbleBase)item).messageId))
                    {
                        _chatHistoryData.Add(item);
                        itemsCount++;
                    }
                }
                else
                {
                    _chatHistoryData.Add(item);
                    itemsCount++;
                }
            }

            mChatWindow._chatHistory.Items.Refresh();
            if (isScroll)
            {
                AddTailAfterScrollToBottom(chm, itemsCount);
            }
        }

        /// <summary>
        /// Adds a TimeLine before new items when the day changes. head is the first incoming item's
        /// createdAt, or "" when that item is a TimeLine or PreChatHistory. tail is the last
        /// existing item's createdAt, the createdTime of a trailing TimeLine, or "" for a trailing
        /// PreChatHistory. An empty list gets no TimeLine; otherwise chm.items must hold at least
        /// one item.
        /// </summary>
        private void AddTailTimeLine(ChatHistoryModel chm)
        {
            if (_chatHistoryData.Count > 0) 
            {
                string head = "";
                string tail = "";
                if (chm.items[0].GetType() != typeof(TimeLine) && chm.items[0].GetType() != typeof(PreChatHistory))
                {
                    head = ((BubbleBase)chm.items[0]).createdAt;
                }

                if (_chatHistoryData[_chatHistoryData.Count - 1].GetType() != typeof(TimeLine) && _chatHistoryData[_chatHistoryData.Count - 1].GetType() != typeof(PreChatHistory))
                {
                    tail = ((BubbleBase)_chatHistoryData[_chatHistoryData.Count - 1]).createdAt;
                }
                else if (_chatHistoryData[_chatHistoryData.Count - 1].GetType() == typeof(TimeLine))
                {
                    tail = ((TimeLine)_chatHistoryData[_chatHistoryData.Count - 1]).createdTime;
                }
                // The new TimeLine is stamped with the current time from TimeUtil.GetCreateTime,
                // not with the incoming message's createdAt.
                if (!TimeUtil.CompareDay(head, tail))
                {
                    TimeLine tl = new TimeLine();
                    tl.day = TimeUtil.ConvertChatTimeLine(TimeUtil.GetCreateTime());
                    tl.createdTime = TimeUtil.GetCreateTime();
                    _chatHistoryData.Add(tl);
                }
            }
        }

        /// <summary>
        /// After items are added, this either follows them to the bottom or shows a preview.
        /// Nothing happens unless the list has more than one item and at least one item was added.
        /// </summary>
        private void AddTailAfterScrollToBottom(ChatHistoryModel chm, int addMessageCount) {

            if (mChatWindow._chatHistory.Items.Count > 1 && addMessageCount > 0)
            {
                ScrollViewer scrollViewer = ControlUtil.GetScrollVeiwerFromTreeView(mChatWindow._chatHistory);

                if (scrollViewer != null) {
                    // The position as a percentage: an offset of 950 in a scrollable height of
                    // 1000 gives 95, so the view follows. With a ScrollableHeight of 0 the ratio
                    // is not a number and the > 90 test fails, but the < 350 test still triggers
                    // the scroll.
                    double sv_Percent = scrollViewer.VerticalOffset / scrollViewer.ScrollableHeight * 100;
                    
                    // The view also follows when the model brought several items, or a single own
                    // text or file message; otherwise the reader is left where they are.
                    if (sv_Percent > 90
                        || scrollViewer.ScrollableHeight < 350
                        || chm.items.Count > 1
                        || (chm.items.Count == 1 && (chm.items[0].GetType() == typeof(RightTextSpeech) ||
                                                    chm.items[0].GetType() == typeof(RightFileSpeech)))
                        )
                    {
                        mChatWindow._HiddenChatGrid.Visibility = Visibility.Collapsed;
                        scrollViewer.ScrollToEnd();

                        //ScrollToEnd() 적용안될 수 있어서 Delay시켜서 처리..
                        timer = new  System.Threading.Timer(obj =>
                        {
                            for (int i = 0; i <= 3; i++)
                            {
                                if (mChatWindow.Dispatcher.Invoke(() => scrollViewer.VerticalOffset == scrollViewer.ExtentHeight))
                                {
                                    break;
                                }
                                mChatWindow.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (System.Action)(() =>
                                {
                                    scrollViewer.ScrollToEnd();
                                }));
                                Thread.Sleep(100);
                            }
                            timer.Dispose();
                        }, null, 100, -1);
                    }
                    else
                    {
                        //굳이 붙은 메시지가 한개였을 필요는 없지만....
                        if (chm.items.Count == 1)
                        {
                            // When the reader is scrolled up and a single message from someone
                            // else arrives, it is shown in the hidden-chat grid instead of moving
                            // the view. The item is read through a LeftTextSpeech cast for its
                            // image and text.
                            if (chm.items[0].GetType() == typeof(LeftTextSpeech)
                                    || chm.items[0].GetType() == typeof(LeftFileSpeech)
                                    || chm.items[0].GetType() == typeof(LeftEmoticonSpeech))
                            {
                                LeftTextSpeech lt = chm.items[0] as LeftTextSpeech;
                                ShowHiddenChatMessage(lt.userImage, lt.message);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the preview fields on the data context and shows the grid.
        /// AddTailAfterScrollToBottom collapses the grid again when it scrolls to the bottom.
        /// </summary>
        private void ShowHiddenChatMessage(string thumbnail, string message)
        {
            mChatWindow.mDataCtx.HiddenChatMemberImage =  thumbnail;
            mChatWindow.mDataCtx.HiddenChatMessage = message;

            mChatWindow._HiddenChatGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// This and the next two methods only forward to ChatStatusChanger, which updates items in
        /// the shared collection.
        /// </summary>
        public void UpdateUploadMessage(DownUploadStatusInfo dsif)
        {
            mStatusChanger.AddUpload(dsif);
        }

        public void UpdateSendMessage(SendMessageEntity sci)
        {
            mStatusChanger.AddSemiCompleteMessage(sci);
        }

        public void UpdateDownloadChatHistoryView(String messageId, ChatHistoryFileEntity fileEntity)
        {
            mStatusChanger.AddDownload(messageId, fileEntity);
        }
        
        /// <summary>
        /// 실시간으로 들어오는 메시지 처리
        /// </summary>
        /// <param name="cmto"></param>
        public void AddChatMessage(ChatMessageTO cmto)
        {
            // Until the first page is in, messages are queued here and replayed later by
            // InitializeChatHistory.
            if (IsInitChatHistory == false)
            {
                if (Logger.isInfo())
                {
                    Logger.writeInfo("ChatHistoryMgt/AddChatMessage Not init ChatHisotry Add PreInitRecvMessage Enqueue ", cmto.ToString());
                }
                PreInitRecvMessage.Enqueue(cmto);
                return;
            }
            //confirm 메시지 처리.
            if (cmto.type.ToUpper().Equals(ChatMessageTO.TYPE_CONFIRM))
            {
                // Confirm notices only update read state through the status changer and never add
                // an item. The type is upper-cased before the comparison.
                mStatusChanger.AddConfirmMessage(cmto);
                return;
            }

            // In search mode the list shows a searched range, so a live message is only previewed,
            // with an image path made by joining the default server URL and the sender's userImg.
            // The message is not added to the list.
            if (_isSearchMode)
            {
                ShowHiddenChatMessage(UrlManager.getDefaultServerURL() + cmto.from.userImg, cmto.message);
                return;
            }
            // A normal message is also passed on as a confirm range from "0" to its own id, and is
            // then added at the new-message position.
            cmto.confirmedBeginMessageId = "0";
            cmto.confirmedEndMessageId = cmto.messageId;
            mStatusChanger.AddConfirmMessage(cmto);
            AddTailChatHistoryOnNew(ChatHistoryModel.convertChatMessageModelFromTO(cmto, mChatWindow.mDataCtx.mChatType, mChatWindow.mDataCtx.ChatSeq, mChatWindow.GetChatUserSeq(), mChatWindow.ChatMemberManager.GetCurrentMemberCount()));
        }

        /// <summary>
        /// Appends a visible PreChatHistory marker, then the message, and marks history as
        /// initialised so that later live messages are added directly. Because the marker is now
        /// the last item, AddTailTimeLine compares the message against an empty tail.
        /// </summary>
        public void AddPubsubMessageOnNew(ChatMessageTO cmto)
        {
            PreChatHistory pch = new PreChatHistory();
            pch.visible = Visibility.Visible;
            _chatHistoryData.Add(pch);
            AddTailChatHistoryOnNew(ChatHistoryModel.convertChatMessageModelFromTO(cmto, mChatWindow.mDataCtx.mChatType, mChatWindow.mDataCtx.ChatSeq, mChatWindow.GetChatUserSeq(), mChatWindow.ChatMemberManager.GetCurrentMemberCount()));
            IsInitChatHistory = true;
        }
        
        public void UpdateChatStatus(ChatMessageTO cmto)
        {
            mStatusChanger.AddSendCompleteMessage(cmto);
        }

        /// <summary>
        /// Marks the first own message whose cid equals cid as deleted, by setting the uploadStatus
        /// of its uploadFile. Only RightTextSpeech, RightFileSpeech and RightEmoticonSpeech items
        /// are checked, and nothing changes when no item matches.
        /// </summary>
        public void UpdateChatStatusToDeleted(String cid)
        {
            String rcid = String.Empty;
            int index = -1;
            for (int i = 0; i < _chatHistoryData.Count; i++)
            {
                var type = _chatHistoryData[i].GetType();
                if (type == typeof(RightTextSpeech) || type == typeof(RightFileSpeech) || type == typeof(RightEmoticonSpeech))
                    rcid = ((RightTextSpeech)_chatHistoryData[i]).cid;

                // rcid keeps the last own cid seen, so for other item types it still holds a cid
                // that did not match. A match breaks the loop at once, which means the first
                // matching own item is the one found.
                if (rcid != null && rcid.Equals(cid))
                {
                    index = i;
                    break;
                }
            }

            if (index >= 0)
                ((RightTextSpeech)_chatHistoryData[index]).uploadFile.uploadStatus = FileDownUploadStatus.Deleted;
        }

        /// <summary>
        /// Asks SQLite to delete the unsent message, then removes the first own item with that cid
        /// from the list in the completion callback. The removal runs whatever result code the task
        /// reports.
        /// </summary>
        public void RemoveSendFailMessage(String cid)
        {
            ChatSqliteTask chatSqliteTask = new ChatSqliteTask();
            chatSqliteTask.delegateTaskComplete += new SqliteTask.TaskComplete(obj =>
            {
                String rcid = String.Empty;
                int index = -1;
                for (int i = 0; i < _chatHistoryData.Count; i++)
                {
                    var type = _chatHistoryData[i].GetType();
                    if (type == typeof(RightTextSpeech) || type == typeof(RightFileSpeech) || type == typeof(RightEmoticonSpeech))
                        rcid = ((RightTextSpeech)_chatHistoryData[i]).cid;

                    if (rcid != null && rcid.Equals(cid))
                    {
                        index = i;
                        break;
                    }
                }

                if (index >= 0)
                    _chatHistoryData.RemoveAt(index);

                if (Logger.isDebug())
                {
                    Logger.writeDebug("ChatHistoryMgt/RemoveSendFailMessage ::DeleteSendFailMessage :: response ");
                }
            });
            if (Logger.isDebug())
            {
                Logger.writeDebug("ChatHistoryMgt/RemoveSendFailMessage ::DeleteSendFailMessage :: request ");
            }
            chatSqliteTask.DeleteSendFailMessage(cid, mChatWindow.mDataCtx.ChatSeq, mChatWindow.mDataCtx.mChatType);
        }

        /// <summary>
        /// Chat History를 User가 Local Path에 파일로 저장
        /// </summary>
        /// <param name="filepath">Chat History가 저장될 Local Path</param>
        public void SaveChatHistoryFile(String filepath)
        {
            // File.CreateText creates the file or overwrites an existing one. Each line is
            // "[createdAt]name : message", file messages get the LAB_FILESEND label and a dash
            // before their text, and NotyLine items are written as "[createdAt]message". Own
            // messages in Fail or Cancel state are left out, emoticon bubbles are not written, and
            // the file is opened in Notepad after it is closed.
            using (System.IO.StreamWriter file = System.IO.File.CreateText(filepath))
            {
                for(int i = 0; i < _chatHistoryData.Count; i++)
                {
                    if (_chatHistoryData[i].GetType() == typeof(RightTextSpeech) || _chatHistoryData[i].GetType() == typeof(RightFileSpeech))
                    {
                        RightTextSpeech textSpeech = _chatHistoryData[i] as RightTextSpeech;
                        if (textSpeech.SendState != SendMessageStatus.Fail && textSpeech.SendState != SendMessageStatus.Cancel)
                        {
                            if (textSpeech.uploadFile != null)
                            {
                                file.WriteLine("[" + textSpeech.createdAt + "]" + textSpeech.sendUserName + " : " + Resources.LAB_FILESEND + "-" + textSpeech.message);
                            }
                            else
                            {
                                file.WriteLine("[" + textSpeech.createdAt + "]" + textSpeech.sendUserName + " : " + textSpeech.message);
                            }
                        }
                    }
                    else if (_chatHistoryData[i].GetType() == typeof(LeftTextSpeech) || _chatHistoryData[i].GetType() == typeof(LeftFileSpeech))
                    {
                        LeftTextSpeech textSpeech = _chatHistoryData[i] as LeftTextSpeech;
                        if (textSpeech.uploadFile != null)
                        {
                            file.WriteLine("[" + textSpeech.createdAt + "]" + textSpeech.sendUserName + " : " + Resources.LAB_FILESEND + "-" + textSpeech.message);
                        }
                        else
                        {
                            file.WriteLine("[" + textSpeech.createdAt + "]" + textSpeech.sendUserName + " : " + textSpeech.message);
                        }
                    }
                    else if (_chatHistoryData[i].GetType() == typeof(NotyLine))
                    {
                        NotyLine noty = _chatHistoryData[i] as NotyLine;
                        file.WriteLine("[" + noty.createdAt + "]" + noty.message);
                    }
                }
            }

            System.Diagnostics.Process.Start("notepad.exe", filepath);
        }

        /// <summary>
        /// Uses the same line layout as SaveChatHistoryFile but builds the text in memory. It also
        /// includes emoticon bubbles and replaces every "T" in createdAt with a space. Own messages
        /// in Fail or Cancel state are left out.
        /// </summary>
        private string GetChatHistoryContent()
        {
            System.Text.StringBuilder chatHistoryData = new System.Text.StringBuilder();
            for (int i = 0; i < _chatHistoryData.Count; i++)
            {
                if (_chatHistoryData[i].GetType() == typeof(RightTextSpeech) || _chatHistoryData[i].GetType() == typeof(RightFileSpeech)
                    || _chatHistoryData[i].GetType() == typeof(RightEmoticonSpeech))
                {
                    RightTextSpeech textSpeech = _chatHistoryData[i] as RightTextSpeech;
                    if (textSpeech.SendState != SendMessageStatus.Fail && textSpeech.SendState != SendMessageStatus.Cancel)
                    {
                        if (textSpeech.uploadFile != null)
                        {
                            chatHistoryData.AppendLine("[" + textSpeech.createdAt.Replace("T", " ") + "]" + textSpeech.sendUserName + " : " + Resources.LAB_FILESEND + "-" + textSpeech.message);
                        }
                        else
                        {
                            chatHistoryData.AppendLine("[" + textSpeech.createdAt.Replace("T", " ") + "]" + textSpeech.sendUserName + " : " + textSpeech.message);
                        }
                    }
                }
                else if (_chatHistoryData[i].GetType() == typeof(LeftTextSpeech) || _chatHistoryData[i].GetType() == typeof(LeftFileSpeech)
                    || _chatHistoryData[i].GetType() == typeof(LeftEmoticonSpeech))
                {
                    LeftTextSpeech textSpeech = _chatHistoryData[i] as LeftTextSpeech;
                    if (textSpeech.uploadFile != null)
                    {
                        chatHistoryData.AppendLine("[" + textSpeech.createdAt.Replace("T", " ") + "]" + textSpeech.sendUserName + " : " + Resources.LAB_FILESEND + "-" + textSpeech.message);
                    }
                    else
                    {
                        chatHistoryData.AppendLine("[" + textSpeech.createdAt.Replace("T", " ") + "]" + textSpeech.sendUserName + " : " + textSpeech.message);
                    }
                }
                else if (_chatHistoryData[i].GetType() == typeof(NotyLine))
                {
                    NotyLine noty = _chatHistoryData[i] as NotyLine;
                    chatHistoryData.AppendLine("[" + noty.createdAt.Replace("T", " ") + "]" + noty.message);
                }
            }

            return chatHistoryData.ToString();
        }

        /// <summary>
        /// Text of the newest message, scanning from the end. The first bubble from another user,
        /// or the first own bubble not in Fail or Cancel state, supplies it; file and text bubbles
        /// both give their message. NotyLine items are passed over, and "" is returned when nothing
        /// qualifies.
        /// </summary>
        private string GetLastChatMessage()
        {
            string chatTitle = string.Empty;
            for (int i = _chatHistoryData.Count - 1; i >= 0; i--)
            {
                if (_chatHistoryData[i].GetType() == typeof(RightTextSpeech) || _chatHistoryData[i].GetType() == typeof(RightFileSpeech)
                    || _chatHistoryData[i].GetType() == typeof(RightEmoticonSpeech))
                {
                    RightTextSpeech textSpeech = _chatHistoryData[i] as RightTextSpeech;
                    if (textSpeech.SendState != SendMessageStatus.Fail && textSpeech.SendState != SendMessageStatus.Cancel)
                    {
                        if (textSpeech.uploadFile != null)
                        {
                            chatTitle = textSpeech.message;
                            break;
                        }
                        else
                        {
                            chatTitle = textSpeech.message;
                            break;
                        }
                    }
                    continue;
                }
                else if (_chatHistoryData[i].GetType() == typeof(LeftTextSpeech) || _chatHistoryData[i].GetType() == typeof(LeftFileSpeech)
                    || _chatHistoryData[i].GetType() == typeof(LeftEmoticonSpeech))
                {
                    LeftTextSpeech textSpeech = _chatHistoryData[i] as LeftTextSpeech;
                    if (textSpeech.uploadFile != null)
                    {
                        chatTitle = textSpeech.message;
                        break;
                    }
                    else
                    {
                        chatTitle = textSpeech.message;
                        break;
                    }
                }
            }
            return chatTitle;
        }

        /// <summary>
        /// Builds a SaveChatEntity from the current chat: ChatSeq, the chat type name, member
        /// names, a thumbnail, the full text from GetChatHistoryContent and the title from
        /// GetLastChatMessage. It then opens SaveChatWindow modally; this method stores nothing
        /// itself.
        /// </summary>
        public void SaveChatHistoryToSqlite()
        {
            SaveChatEntity saveChatEntity = new SaveChatEntity();
            saveChatEntity.ChatSeq = mChatWindow.mDataCtx.ChatSeq;
            saveChatEntity.ChatType = mChatWindow.mDataCtx.mChatType.ToString();
            string chatMemberName = mChatWindow.ChatMemberManager.GetCurrentChatMemberNames();
            saveChatEntity.ChatMember = chatMemberName;
            if (mChatWindow.mDataCtx.mChatType == ChatType.room)
            {
                // Room chats use a fixed resource reference as the thumbnail; other chats use the
                // member's image.
                saveChatEntity.Thumbnail = "res:groupchat_thumb";
            }
            else
            {
                saveChatEntity.Thumbnail = mChatWindow.mDataCtx.MemberImage;
            }
            saveChatEntity.Content = GetChatHistoryContent();
            saveChatEntity.Title = GetLastChatMessage();

            SaveChat.SaveChatWindow saveChatWindow = new SaveChat.SaveChatWindow(saveChatEntity, mChatWindow);
            saveChatWindow.ShowDialog();
        }
        
        /// <summary>
        /// Builds the image viewer list, in list order, from file bubbles whose uploadFile has a
        /// non-empty photoSmallFullPath; own files in Fail or Cancel state are left out. idx
        /// becomes the index in the returned list of the item whose messageId equals messageid, and
        /// stays as passed when none matches. Example: image, non-image file, target image gives a
        /// list of two with idx 1.
        /// </summary>
        public List<ImageViewerItem> FilterImageItems(string messageid, ref int idx)
        {
            List<ImageViewerItem> images = new List<ImageViewerItem>();            
	        for (int i = 0; i < _chatHistoryData.Count; i++)
            {                
		        if (_chatHistoryData[i].GetType() == typeof(RightFileSpeech)) //right
                {
                    RightFileSpeech fileSpeech = _chatHistoryData[i] as RightFileSpeech;
			        if (fileSpeech.SendState != SendMessageStatus.Fail && fileSpeech.SendState != SendMessageStatus.Cancel 
                        && fileSpeech.uploadFile.photoSmallFullPath != null && !fileSpeech.uploadFile.photoSmallFullPath.Equals(""))
                    {
                        if (messageid.Equals(fileSpeech.messageId))
                        {
                            idx = images.Count;
                        }
                        ImageViewerItem item = new ImageViewerItem();
                        item.attId = fileSpeech.uploadFile.attId;
                        item.attName = fileSpeech.uploadFile.attName;
                        item.attSize = fileSpeech.uploadFile.attSize;
                        item.photoSmallFullPath = fileSpeech.uploadFile.photoSmallFullPath;
				        images.Add(item);
			        }
                }
		        else if (_chatHistoryData[i].GetType() == typeof(LeftFileSpeech))
                {
			        LeftFileSpeech fileSpeech = _chatHistoryData[i] as LeftFileSpeech;
			        if (fileSpeech.uploadFile.photoSmallFullPath != null && !fileSpeech.uploadFile.photoSmallFullPath.Equals(""))
                    {
                        if (messageid.Equals(fileSpeech.messageId))
                        {
                            idx = images.Count;
                        }
                        ImageViewerItem item = new ImageViewerItem();
                        item.attId = fileSpeech.uploadFile.attId;
                        item.attName = fileSpeech.uploadFile.attName;
                        item.attSize = fileSpeech.uploadFile.attSize;
                        item.photoSmallFullPath = fileSpeech.uploadFile.photoSmallFullPath;
				        images.Add(item);
			        }
                }
	        }
	        return images;
        }

    }
}
