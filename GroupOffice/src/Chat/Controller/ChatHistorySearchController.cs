/*
 * Runs keyword search over one chat's history and pages the results into a collection bound to the
 * chat window's result list. SearchHistory resets paging to page 0 and replaces the results, while
 * GetNextPage requests the following page with the same keyword and appends it. Each SearchHistory
 * call bumps a counter that the callbacks capture, so replies from an older search are dropped. An
 * empty keyword or a chat without a sequence shows the empty view instead of querying.
 */
using System.Windows;
using GroupOffice.Chat.Model;
using GroupOffice.Chat.TransObject;
using GroupOffice.Chat.Worker;
using GroupOffice.Common;
using GroupOffice.Config;
using GroupOffice.Properties;
using System.Windows.Data;
using System;
using GroupOffice.Util;

namespace GroupOffice.Chat.Controller
{
    class ChatHistorySearchController : IChatHistorySearchController
    {
        /// <summary>
        /// Zero-based page index sent with each request; reset by SearchHistory and advanced by
        /// GetNextPage.
        /// </summary>
        private int SEARCH_PAGE;
        /// <summary>
        /// Page size sent with each request and also passed to the model conversion.
        /// </summary>
        private int SEARCH_OFFSET = 20;
        private string mKeyword;
        /// <summary>
        /// Generation counter, incremented by every SearchHistory call, including calls that return
        /// early, so those calls also invalidate pending replies.
        /// </summary>
        private int mSearchCount;

        private CompositeCollection _chatSearchHistoryData = new CompositeCollection();
        private ChatWindow mParent;

        public ChatHistorySearchController(ChatWindow window)
        {
            this.mParent = window;
        }

        private void ShowEmptyView(string msg) {
            this._chatSearchHistoryData.Clear();
            mParent.SearchResultEmptyContentView.Visibility = Visibility.Visible;
            mParent.SearchResultEmptyContentViewContent.Text = msg;
        }

        public void SearchHistory(string keyword) {
            int search = ++mSearchCount;
            if (keyword == null || keyword.Equals("")) {
                this.ShowEmptyView(Resources.LAB_CHAT_SEARCH);
                return;
            }
            if (mParent.mDataCtx.ChatSeq == null) {
                this.ShowEmptyView("\"" + keyword + "\" " + Resources.LAB_SEARCH_NORESULT);
                return;
            }
            this.mKeyword = keyword;
            this.SEARCH_PAGE = 0;
            ChatWorker worker = new ChatWorker();
            worker.CommandComplete += ((CommandResultTO obj) => {
                // A reply from a superseded search is ignored.
                if (search != mSearchCount)
                {
                    return;
                }
                CommandResultTO commandResult = obj;
                if (commandResult.code.Equals(GOExCode.SUCCESS))
                {
                    ChatHistoryTO results = commandResult.obj as ChatHistoryTO;
                    // Both the transport code and the payload code must be SUCCESS and there must
                    // be rows; otherwise the no-result message is shown.
                    if (results.code.Equals(GOExCode.SUCCESS) && results.data.Count > 0)
                    {
                        this.mParent.SearchResultEmptyContentView.Visibility = Visibility.Hidden;
                        this.initSearchResult(ChatHistoryModel.convertSearchModelFromTO(results, this.mParent.mDataCtx.mChatType, this.mParent.mDataCtx.ChatSeq, this.SEARCH_OFFSET, this.mParent.GetChatUserSeq()).items);
                    } else {
                        this.ShowEmptyView("\"" + keyword + "\" " + Resources.LAB_SEARCH_NORESULT);
                    }
                }
                else
                {
                    GOMsgBox.Show(commandResult, this.mParent);
                }
            });
            // Numbers are sent as strings, and the chat type is sent as its enum name through
            // string concatenation.
            worker.SearchChatCommand(SEARCH_OFFSET + "", SEARCH_PAGE + "", mKeyword, this.mParent.mDataCtx.mChatType + "", mParent.mDataCtx.ChatSeq);
        }

        private void initSearchResult(CompositeCollection items) {
            this._chatSearchHistoryData.Clear();
            this.mParent._SearchContentLayer.Visibility = Visibility.Visible;
            foreach (var item in items)
            {
                this._chatSearchHistoryData.Add(item);
            }
            this.mParent._chatSearchHistory.ItemsSource = this._chatSearchHistoryData;
        }

        public void GetNextPage() {
            
            // The page index advances before the reply arrives, even if the request later fails or
            // returns no rows.
            SEARCH_PAGE++;
            // Captures the current generation without bumping it, so a page reply is dropped only
            // if a new search starts in the meantime.
            int search = mSearchCount;
            ChatWorker worker = new ChatWorker();
            worker.CommandComplete += ((CommandResultTO obj) => {
                if (search != mSearchCount)
                {
                    return;
                }
                CommandResultTO commandResult = obj;
                if (commandResult.code.Equals(GOExCode.SUCCESS))
                {
                    ChatHistoryTO results = commandResult.obj as ChatHistoryTO;
                    // An empty page adds nothing and shows no message.
                    if (results.code.Equals(GOExCode.SUCCESS) && results.data.Count > 0)
                    {
                        this.moreSearchResult(ChatHistoryModel.convertSearchModelFromTO(results, this.mParent.mDataCtx.mChatType, this.mParent.mDataCtx.ChatSeq, this.SEARCH_OFFSET, this.mParent.GetChatUserSeq()).items);
                    }
                }
                else
                {
                    GOMsgBox.Show(commandResult, this.mParent);
                }
            });
            worker.SearchChatCommand(SEARCH_OFFSET + "", SEARCH_PAGE + "", mKeyword, this.mParent.mDataCtx.mChatType + "", mParent.mDataCtx.ChatSeq);
        }

        private void moreSearchResult(CompositeCollection items)
        {
            // A trailing NextChatHistory placeholder from the previous page is removed before
            // appending, so the new page's items follow the earlier results directly.
            if (this._chatSearchHistoryData[this._chatSearchHistoryData.Count - 1].GetType() == typeof(NextChatHistory))
            {
                this._chatSearchHistoryData.RemoveAt(this._chatSearchHistoryData.Count - 1);
            }

            foreach (var item in items)
            {
                this._chatSearchHistoryData.Add(item);
            }
        }
    }
}
