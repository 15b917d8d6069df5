/*
 * Lists saved chats page by page, with a delayed search and more rows loaded when scrolled to the
 * bottom. All loading goes through GetSaveChatList, which records the request type. Its completion
 * callback then binds a new collection (INIT), clears and refills the bound collection (SEARCH,
 * REFRESH), or appends a page (MORE, SEARCH_MORE). pageEntity carries the page number into the
 * query: search and refresh reset it to 0, and the scroll handler advances it. The window
 * subscribes to SaveChatEventHandler in its constructor and unsubscribes in OnClosed. It applies
 * delete and title-update events raised elsewhere to the in-memory list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using GroupOffice.Common;
using GroupOffice.Common.BaseWindow;
using GroupOffice.Common.Control;
using GroupOffice.Common.Sqlite;
using GroupOffice.Config;
using GroupOffice.Properties;
using GroupOffice.SaveChat.Data;
using GroupOffice.SaveChat.Model;
using GroupOffice.SaveChat.Worker;
using GroupOffice.Util;

namespace GroupOffice.SaveChat
{
    /// <summary>
    /// SaveChatListWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SaveChatListWindow : BaseWindow
    {
        /// <summary>
        /// Bound as ItemsSource after the INIT load. Later requests change this same instance in
        /// place instead of replacing it, so the list keeps showing it.
        /// </summary>
        private CompositeCollection saveChatListData;

        private PageEntity pageEntity;
        /// <summary>
        /// Remembered so the scroll handler knows whether the next page continues the plain list or
        /// the current search.
        /// </summary>
        private RequestType currentRequestType;
        private enum RequestType { INIT, MORE, SEARCH, SEARCH_MORE, REFRESH }

        /// <summary>
        /// Set when a page comes back shorter than pageEntity.Offset; cleared again by search and
        /// refresh.
        /// </summary>
        private bool isLastPage = false;

        /// <summary>
        /// Latest search box text, read when the delay timer fires and again for each SEARCH_MORE
        /// page.
        /// </summary>
        private string searchText = "";
        private DispatcherTimer searchTimer;

        /// <summary>
        /// Blocks further page requests while one is running, because scroll events keep firing at
        /// the bottom.
        /// </summary>
        private bool isMoreRequestIng = false;

        public SaveChatListWindow(Window parent)
        {
            InitializeComponent();
            this.pageEntity = new PageEntity();
            this.pageEntity.Page = 0;
            this.mParentWindow = parent;
            // INIT with empty search text requests page 0 without a filter.
            GetSaveChatList(RequestType.INIT, "");

            // Paired with the unsubscribe in OnClosed, so a closed window no longer receives these
            // events.
            SaveChatEventHandler.Instance().Notify += SaveChatUpdateEvent;
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.initializeBaseWindow();
            this.Icon = ImageUtil.IconToBitmapFram(Properties.Resources.icon32);
            this.SetParentWindowSidePosition();
        }

        protected override void EscCloseEvent(object sender, KeyEventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            SaveChatEventHandler.Instance().Notify -= SaveChatUpdateEvent;
            base.OnClosed(e);
        }

        private void SaveChatUpdateEvent(SaveChatEventEntity entity)
        {
            if (entity.Action == SaveChatEventEntity.EventType.DELETE)
            {
                string id = entity.Param.ToString();

                // The loop breaks right after Remove, so enumeration never continues over a
                // collection changed during the foreach.
                foreach (var item in saveChatListData)
                {
                    if (((SaveChatListItem)item).Id.Equals(id))
                    {
                        saveChatListData.Remove(item);
                        _SaveChatList.Items.Refresh();
                        break;
                    }
                }
            }
            else if (entity.Action == SaveChatEventEntity.EventType.TITLE_UPDATE)
            {
                // For title updates, Param is a Hashtable carrying "id" and "title".
                Hashtable param = (Hashtable)entity.Param;
                foreach (var item in saveChatListData)
                {
                    if (((SaveChatListItem)item).Id.Equals((string)param["id"]))
                    {
                        ((SaveChatListItem)item).Title = (string)param["title"];

                        _SaveChatList.Items.Refresh();
                        break;
                    }
                }
            }
        }

        public void RefreshList()
        {
            // Paging restarts at page 0 so the reload begins from the first rows.
            pageEntity.Page = 0;
            GetSaveChatList(RequestType.REFRESH, "");
        }

        protected override void SetOnTitleLeft(ContentPresenter presenter)
        {
            this.Title = Properties.Resources.LAB_SAVECHAT_LIST;
            SetTitleText(Properties.Resources.LAB_SAVECHAT_LIST, presenter);
        }

        private void GetSaveChatList(RequestType reqType, string searchText)
        {
            currentRequestType = reqType;
            SaveChatSqliteTask task = new SaveChatSqliteTask();
            task.delegateTaskComplete += (obj) =>
            {
                // Cleared on every completion, success or failure, so a failed page request does
                // not block later scroll loads.
                isMoreRequestIng = false;
                SqliteResultTO resultTO = obj as SqliteResultTO;
                if (resultTO.code.Equals(GOExCode.SUCCESS))
                {
                    Logger.writeInfo("SaveChatListWindow/GetSaveChatList Success ");
                    if (reqType == RequestType.INIT)
                    {
                        // Only INIT replaces the collection reference; every other request type
                        // works on the instance stored here.
                        saveChatListData = ((SaveChatListModel)resultTO.obj).Children;

                        if (saveChatListData.Count > 0)
                        {
                            _AlertMessage.Visibility = Visibility.Hidden;
                            _SaveChatList.Items.Clear();
                            _SaveChatList.ItemsSource = saveChatListData;
                            _DataCount.Text = _SaveChatList.Items.Count.ToString();
                        }
                        else
                        {
                            _SaveChatList.ItemsSource = saveChatListData;
                            _AlertMessage.Text = Properties.Resources.MSG_SAVECHAT_NOLIST;
                            _AlertMessage.Visibility = Visibility.Visible;
                        }

                    }
                    else if (reqType == RequestType.SEARCH || reqType == RequestType.REFRESH)
                    {
                        // Search and refresh start over from page 0, so old rows are dropped and
                        // paging is enabled again.
                        saveChatListData.Clear();
                        isLastPage = false;

                        SaveChatListModel searchSaveChatModel = (SaveChatListModel)resultTO.obj;
                        if (searchSaveChatModel != null && searchSaveChatModel.Children.Count > 0)
                        {
                            _AlertMessage.Visibility = Visibility.Hidden;
                            foreach (var item in searchSaveChatModel.Children)
                            {
                                saveChatListData.Add(item);
                            }
                            _DataCount.Text = _SaveChatList.Items.Count.ToString();
                        }
                        else
                        {
                            _AlertMessage.Text = Properties.Resources.MSG_SAVECHAT_NOSEARCH;
                            _AlertMessage.Visibility = Visibility.Visible;
                        }
                        _SaveChatList.Items.Refresh();
                    }
                    else if (reqType == RequestType.MORE || reqType == RequestType.SEARCH_MORE)
                    {
                        SaveChatListModel tempData = (SaveChatListModel)resultTO.obj;

                        // A page with fewer rows than Offset means nothing is left. With an Offset
                        // of 20 and 7 rows returned, isLastPage becomes true and the scroll
                        // handler stops asking for more.
                        if (tempData.Children.Count < pageEntity.Offset)
                        {
                            isLastPage = true;
                        }

                        if (tempData != null && tempData.Children.Count > 0)
                        {
                            _AlertMessage.Visibility = Visibility.Hidden;
                            foreach (var item in tempData.Children)
                            {
                                saveChatListData.Add(item);
                            }
                            _DataCount.Text = _SaveChatList.Items.Count.ToString();
                        }


                        _SaveChatList.Items.Refresh();
                    }
                }
                else
                {
                    // On failure the list is left as it was; only a message is shown and the error
                    // is logged.
                    GOMsgBox.Show(Properties.Resources.MSG_SAVECHAT_LOAD_FAIL, this);
                    Logger.writeError("SaveChatListWindow/GetSaveChatList fail " + "code=" + resultTO.code + ", message=" + resultTO.message);
                }
            };

            task.SearchSaveChatList(searchText, this.pageEntity);
        }
        
      

        private void _SaveChatList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (_SaveChatList.SelectedItem == null)
                return;

            Console.WriteLine("_SaveChatList_MouseDoubleClick item=" + _SaveChatList.SelectedItem);
            SaveChatWindowManager.GetInstance().ShowSaveChatDetailWindow(((SaveChatListItem)_SaveChatList.SelectedItem).Id);

        }

        private void _SearchTextBox_TextChangeEvent(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            searchText = textBox.Text;
            Console.WriteLine("_SearchTextBox_TextChangeEvent " + searchText);
            // Restarting the timer on every change delays the search until typing pauses for 1000
            // ms. The timer is created once and then reused.
            if (searchTimer != null)
            {
                searchTimer.Stop();
                searchTimer.Start();
            }
            else
            {
                searchTimer = new DispatcherTimer();
                searchTimer.Interval = TimeSpan.FromMilliseconds(1000);
                searchTimer.Tick += SearchTextEvent;
                searchTimer.Start();
            }
        }

        private void SearchTextEvent(object sender, EventArgs e)
        {
            Console.WriteLine("SearchMember " + searchText);

            // A new search always starts from the first page.
            pageEntity.Page = 0;
            GetSaveChatList(RequestType.SEARCH, searchText);
            // Stopped after firing, so each pause in typing triggers one search only.
            searchTimer.Stop();
        }

        private void _SaveChatList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (ControlUtil.IsListBoxBottomPosition(_SaveChatList))
            {
                Console.WriteLine("_SaveChatList_ScrollChanged bottom");
                // Loads more only when no request is running, the list holds at least one full
                // page and the last page has not been reached. A list shorter than Offset already
                // shows everything.
                if (isMoreRequestIng == false && _SaveChatList.Items.Count >= pageEntity.Offset && isLastPage == false)
                {
                    // Keeps the mode of the previous request: plain paging sends empty search
                    // text, and search paging sends the current searchText.
                    if (currentRequestType == RequestType.INIT || currentRequestType == RequestType.MORE || currentRequestType == RequestType.REFRESH)
                    {
                        pageEntity.Page += 1;
                        GetSaveChatList(RequestType.MORE, "");
                    }
                    else if (currentRequestType == RequestType.SEARCH || currentRequestType == RequestType.SEARCH_MORE)
                    {
                        pageEntity.Page += 1;
                        GetSaveChatList(RequestType.SEARCH_MORE, searchText);
                    }

                    isMoreRequestIng = true;
                }
            }
        }

        private void _saveFileButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag is expected to hold the row's SaveChatListItem.
            SaveChatListItem model = ((Button)sender).Tag as SaveChatListItem;
            Logger.writeDebug("SaveChatListWindow/_saveFileButton_Click " + model);
            SaveChatToFile toFile = new SaveChatToFile();
            toFile.SaveChatFileFromID(model.Id, this);
        }

        private void _deleteButton_Click(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("_deleteButton_Click " + ((Button)sender).Tag);
            if (GOMsgBox.Show(Properties.Resources.LAB_ALIM, Properties.Resources.ALERT_SAVECHAT_DELETE, MsgBoxButtonType.YESNO, this) == false)
                return;


            // This delete removes the row only from this window's collection. Unlike the detail
            // window, it does not notify through SaveChatEventHandler.
            SaveChatListItem item = ((Button)sender).Tag as SaveChatListItem;
            SaveChatSqliteTask task = new SaveChatSqliteTask();

            task.delegateTaskComplete += (obj) =>
            {
                SqliteResultTO resultTO = obj as SqliteResultTO;
                if (resultTO.code.Equals(GOExCode.SUCCESS))
                {
                    saveChatListData.Remove(item);
                    _SaveChatList.Items.Refresh();
                }
                else
                {
                    Logger.writeError("SaveChatDetailWindow/Delete_Click fail " + "code=" + resultTO.code + ", message=" + resultTO.message);
                    GOMsgBox.Show(Properties.Resources.MSG_SAVECHAT_DELETE_FAIL, this);
                }
            };

            task.DeleteSaveChat(item.Id);

        }
    }
}
