/*
 * Shows the user's notification list as a paged WPF list that loads more as it scrolls, and runs
 * every server action on it through short-lived NotiWorker instances. Each action creates a new
 * worker, attaches a CommandComplete callback, then issues one command. The callback updates the
 * bound CompositeCollection, the Delete and Clear buttons and the empty view, and tells MainPage
 * to adjust its tab counters. InitializeNoticeData reloads from page 0 and replaces the
 * collection, while MoreNoticeData appends the next page in place. The fields page, lastPage and
 * isMoreRequestIng carry the paging state between them.
 */
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Config;
using GroupOffice.Notice.Model;
using GroupOffice.Notice.TransObject;
using GroupOffice.Notice.Worker;
using GroupOffice.Util;
using GroupOffice.Main;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace GroupOffice.Notice
{
    /// <summary>
    /// NoticePage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class NoticePage : Page
    {

        /// <summary>
        /// Page size sent with every list request, kept as a string because NoticeReqTO fields are
        /// strings; MoreNoticeData's literal 15 must match it.
        /// </summary>
        private const string OFFSET = "15";
        /// <summary>
        /// Zero-based index of the last page merged into the list; it is reset to 0 on reload and
        /// advanced only after a successful extra page.
        /// </summary>
        private int page;
        /// <summary>
        /// Server flag copied from each response; paging continues only while it is exactly
        /// "false". It starts empty so that a scroll before the first load fails the check before
        /// the still-null list is read.
        /// </summary>
        private String lastPage = "";
        /// <summary>
        /// Set while an extra page request is in flight, so the burst of scroll events at the
        /// bottom starts only one request.
        /// </summary>
        private bool isMoreRequestIng = false;
        private MainPage mMainPage;
        /// <summary>
        /// Collection bound as the ListBox ItemsSource; it holds NoticeItem entries mixed with
        /// TimeLineItem entries, and a full reload replaces the whole instance.
        /// </summary>
        public CompositeCollection _noticeListData;


        /// <summary>
        /// The first list request is started before mMainPage is assigned; this works because the
        /// load callback touches only this page's controls.
        /// </summary>
        public NoticePage(MainPage page)
        {
            InitializeComponent();
            InitializeNoticeData();
            mMainPage = page;
        }

        /// <summary>
        /// Requests page 0 with page size OFFSET and rebuilds the list from the response. Besides
        /// the constructor, CheckNewNotice and a successful Clear also call it. A non-success code
        /// is rethrown as GOException so that it goes through the same log-and-message path as any
        /// other failure.
        /// </summary>
        private void InitializeNoticeData()
        {
            page = 0;
            NoticeReqTO nrto = new NoticeReqTO();
            nrto.offset = OFFSET;
            nrto.page = page.ToString();

            NotiWorker worker = new NotiWorker();
            worker.CommandComplete += delegate(CommandResultTO obj)
            {
                try
                {
                    CommandResultTO result = obj;

                    if (result.code.Equals(GOExCode.SUCCESS))
                    {
                        NoticeTO data = result.obj as NoticeTO;

                        // Because the collection is replaced rather than cleared, any items from
                        // earlier pages disappear on reload.
                        if (data.data.Count > 0)
                        {
                            NoticeModel noticeList = NoticeModel.ConvertFromTO(data, "");
                            _noticeListData = noticeList.Children;

                            _Delete.Visibility = Visibility.Visible;
                            _Clear.Visibility = Visibility.Visible;
                            EmptyView.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            // An empty result still binds a fresh empty collection, so later Add
                            // and Count calls have a non-null target.
                            _noticeListData = new CompositeCollection();

                            _Delete.Visibility = Visibility.Collapsed;
                            _Clear.Visibility = Visibility.Collapsed;
                            EmptyView.Visibility = Visibility.Visible;
                        }

                        _noticeList.ItemsSource = _noticeListData;
                        lastPage = data.page.lastPage;
                    }
                    else
                    {
                        throw new GOException(result.code, result.message);
                    }
                }
                catch (Exception e)
                {
                    Logger.writeError(new String[] { "NoticePage/InitializeNoticeData Exception ", e.Message, e.StackTrace });
                    GOMsgBox.Show(Properties.Resources.MSG_ERR_WORKFLOW);
                }
            };

            worker.GetNotiCommand(nrto);
        }

        /// <summary>
        /// Fetches the "my news" summary. On success it first reloads the list from page 0, then
        /// passes the summary to MainPage for the tab badges. If newNotiCount parses to a positive
        /// number, it asks the server to reset the new-count. A count that does not parse, or is 0,
        /// skips that reset.
        /// </summary>
        public void CheckNewNotice()
        {
            NotiWorker worker = new NotiWorker();
            worker.CommandComplete += delegate(CommandResultTO obj)
            {
                CommandResultTO result = obj;

                if (result.code.Equals(GOExCode.SUCCESS))
                {
                    MyNewsTO data = result.obj as MyNewsTO;
                    InitializeNoticeData();
                    mMainPage.SetTabNewCount(data);
                    int newCount;
                    if (Int32.TryParse(data.data.newNotiCount, out newCount))
                    {
                        if (newCount > 0)
                        {
                            clearNewNoti();
                        }
                    }
                }
                else
                {
                    Logger.writeInfo(new String[] { "NoticePage/CheckNewNotice() fail code=", result.code, ", message=", result.message, ", name=", result.name });
                }
            };
            Console.WriteLine("NoticePage/CheckNewNotice GetMyNewsCommand()");
            worker.GetMyNewsCommand();
        }

        /// <summary>
        /// Tells the server the new notifications have been seen. Only after success does it clear
        /// MainPage's tab counter, so the badge stays when the server call fails.
        /// </summary>
        private void clearNewNoti()
        {
            NotiWorker worker = new NotiWorker();
            worker.CommandComplete += delegate(CommandResultTO obj)
            {
                CommandResultTO result = obj;

                if (result.code.Equals(GOExCode.SUCCESS))
                {
                    ClearNewNotiTO data = result.obj as ClearNewNotiTO;
                    mMainPage.ClearTabNotiNewCount();
                }
                else
                {
                    Logger.writeInfo(new String[] { "NoticePage/clearNewNoti() fail code=", result.code, ", message=", result.message, ", name=", result.name });
                }
            };
            Console.WriteLine("NoticePage/clearNewNoti ClearNewNotiCommand()");
            worker.ClearNewNotiCommand();
        }

        /// <summary>
        /// Appends the next page when all three hold: no extra request is pending, the server said
        /// more pages exist, and at least one full page (15 entries) is loaded. Example: after the
        /// first load page is 0, so this requests page "1" with offset "15". page becomes 1 only
        /// once that response succeeds.
        /// </summary>
        private void MoreNoticeData()
        {
            if (isMoreRequestIng == false && lastPage.Equals("false") && _noticeListData.Count >= 15)
            {
                isMoreRequestIng = true;
                NoticeReqTO nrto = new NoticeReqTO();
                nrto.offset = OFFSET;
                nrto.page = (page + 1).ToString();

                NotiWorker worker = new NotiWorker();
                worker.CommandComplete += delegate(CommandResultTO obj)
                {
                    // The guard is cleared before the result is checked, so a failed request can
                    // be tried again on the next scroll.
                    isMoreRequestIng = false;
                    CommandResultTO result = obj;
                    if (result.code.Equals(GOExCode.SUCCESS))
                    {
                        NoticeTO data = result.obj as NoticeTO;
                        page++;
                        // The conversion receives the createdAt of the current last entry, which
                        // must be a NoticeItem for this cast to succeed.
                        NoticeModel noticeList = NoticeModel.ConvertFromTO(data, ((NoticeItem)_noticeListData[_noticeListData.Count - 1]).createdAt);
                        for (int i = 0; i < noticeList.Children.Count; i++)
                        {
                            _noticeListData.Add(noticeList.Children[i]);
                        }

                        lastPage = data.page.lastPage;
                    }
                    else
                    {
                        GOMsgBox.Show(result);
                    }
                };

                worker.GetNotiCommand(nrto);
            }
        }

        /// <summary>
        /// Every scroll change checks whether the list is at its bottom; MoreNoticeData's own
        /// guards stop repeated requests.
        /// </summary>
        private void _noticeList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {

            if (ControlUtil.IsListBoxBottomPosition(_noticeList))
            {
                MoreNoticeData();
            }
        }

        private void _noticeList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenNotice();
        }

        /// <summary>
        /// Acts only on a selected NoticeItem, so TimeLineItem rows do nothing. The link opens only
        /// when the item's company allows PC messenger access. The item is marked read locally and
        /// MainPage's count decreases once, even when access is refused.
        /// </summary>
        private void OpenNotice()
        {
            if (_noticeList.SelectedItem != null && _noticeList.SelectedItem.GetType().Equals(typeof(GroupOffice.Notice.Model.NoticeItem)))
            {
                NoticeItem item = ((NoticeItem)_noticeList.SelectedItem);

                if (ApplicationCommonData.data.GroupCompany.GetCompanyInfo(item.companyId).UserPcMessengerAccessible)
                {
                    ControlUtil.OpenGOGate(item.linkUrl, item.companyId);
                }
                else
                {
                    GOMsgBox.Show(Properties.Resources.MSG_CANNOT_ACCESS_CONTENT);
                }

                if (!item.isRead)
                {
                    item.isRead = true;
                    mMainPage.DecreaseAlimCount();
                }
            }
        }

        /// <summary>
        /// After a Yes in the confirmation box, deletes all notifications on the server. Only on
        /// success does it empty the local list, show the empty view and reset MainPage's count.
        /// </summary>
        private void _Delete_Click(object sender, RoutedEventArgs e)
        {
            bool? answer = GOMsgBox.Show(Properties.Resources.LAB_ALIM, Properties.Resources.ALERT_NOTI_DELETE, MsgBoxButtonType.YESNO);
            if (!answer.Value)
            {
                return;
            }
            NotiWorker worker = new NotiWorker();
            worker.CommandComplete += delegate(CommandResultTO obj)
            {
                CommandResultTO result = obj;

                if (result.code.Equals(GOExCode.SUCCESS))
                {
                    _noticeListData.Clear();

                    EmptyView.Visibility = Visibility.Visible;
                    _Delete.Visibility = Visibility.Collapsed;
                    _Clear.Visibility = Visibility.Collapsed;
                    mMainPage.ResetAlimNewCount();
                }
                else
                {
                    GOMsgBox.Show(result);
                }
            };
            worker.DeleteNoticeCommand();
        }

        /// <summary>
        /// After a Yes in the confirmation box, sends the server's "read all" command, then reloads
        /// from page 0 so that the read state shown comes from the server.
        /// </summary>
        private void _Clear_Click(object sender, RoutedEventArgs e)
        {
            bool? answer = GOMsgBox.Show(Properties.Resources.LAB_ALIM, Properties.Resources.ALERT_NOTI_CLEAR, MsgBoxButtonType.YESNO);
            if (!answer.Value)
            {
                return;
            }
            NotiWorker worker = new NotiWorker();
            worker.CommandComplete += delegate(CommandResultTO obj)
            {
                CommandResultTO result = obj;

                if (result.code.Equals(GOExCode.SUCCESS))
                {
                    InitializeNoticeData();
                }
                else
                {
                    GOMsgBox.Show(result);
                }
            };
            worker.ClearNoticeCommand();
        }

        /// <summary>
        /// Deletes one notification on the server, then removes it locally by id. If this leaves a
        /// TimeLineItem followed by another TimeLineItem or by the end of the list, that
        /// TimeLineItem is removed too. Example: [A, n1, B, n2] with A and B as TimeLineItems;
        /// deleting n1 gives [A, B, n2], and because A is now followed directly by B, A is removed,
        /// giving [B, n2].
        /// </summary>
        private void DeleteNotiItem(string id) {
            NotiWorker worker = new NotiWorker();
            worker.CommandComplete += delegate (CommandResultTO obj)
            {
                CommandResultTO result = obj;

                if (result.code.Equals(GOExCode.SUCCESS))
                {

                    for (int i = 0; i < _noticeListData.Count; i++)
                    {
                        Object o = _noticeListData[i];
                        if (o.GetType().Equals(typeof(NoticeItem)))
                        {
                            NoticeItem ni = o as NoticeItem;
                            if (ni.id.Equals(id))
                            {
                                _noticeListData.RemoveAt(i);
                                if (_noticeListData[i - 1] is TimeLineItem && (i == _noticeListData.Count || _noticeListData[i] is TimeLineItem))
                                {
                                    _noticeListData.RemoveAt(i - 1);
                                }
                                break;
                            }
                        }
                    }
                    // Counts only NoticeItem entries, so a list holding nothing but TimeLineItem
                    // entries also counts as empty and is cleared.
                    if (GetNotiItemCount() <= 0)
                    {
                        _noticeListData.Clear();

                        EmptyView.Visibility = Visibility.Visible;
                        _Delete.Visibility = Visibility.Collapsed;
                        _Clear.Visibility = Visibility.Collapsed;
                        mMainPage.ResetAlimNewCount();
                    }
                }
                else
                {
                    GOMsgBox.Show(result);
                }
            };
            worker.DeleteNoticeItemCommand(id);
        }

        /// <summary>
        /// Counts entries whose exact runtime type is NoticeItem, ignoring TimeLineItem rows.
        /// </summary>
        private int GetNotiItemCount() {
            int count = 0;
            for (int i = 0; i < _noticeListData.Count; i++)
            {
                if (_noticeListData[i].GetType().Equals(typeof(NoticeItem)))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Each row's delete button carries its NoticeItem in Tag, which supplies the id to delete.
        /// </summary>
        private void _deleteButton_Click(object sender, RoutedEventArgs e)
        {
            NoticeItem data = ((Button)sender).Tag as NoticeItem;
            DeleteNotiItem(data.id);
        }

        /// <summary>
        /// Enter on the list opens the selected notice, the same way a double-click does.
        /// </summary>
        private void _noticeList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                OpenNotice();
            }
        }

        /// <summary>
        /// Builds the alarm-settings URL on the default server, URL-encodes it into a gate URL for
        /// the current company and hands it to the shell. Process.Start throws Win32Exception when
        /// the shell cannot launch the target; the message box then shows the error together with
        /// the unencoded URL.
        /// </summary>
        private void _alrimSettingBtn_Click(object sender, RoutedEventArgs e)
        {
            string url = UrlManager.getDefaultServerURL() + UrlManager.URL_ALRIM_SETTING;

            String gogateUrl = ControlUtil.getGOGateURL(StringUtil.UrlEncode(url), ApplicationCommonData.data.CurruntCompany.CompanyId);
            try
            {
                Process.Start(gogateUrl);
            }
            catch (System.ComponentModel.Win32Exception we)
            {
                Logger.writeError(new String[] { "_alrimSettingBtn_Click Win32Exception ", we.Message });
                GOMsgBox.Show(we.Message + "\nurl=" + url);
            }
        }
    }
}
