/*
 * Lists AlimTalk messages page by page. On load it requests page 0 of PAGE_OFFSET items through an
 * AlimTalkWorker. The callback either shows the empty layer or binds the items and passes the
 * response to AlimTalkPageManager. The previous and next buttons and the page combo request other
 * pages, and a double click opens the detail window for a message. A reload event on the
 * AlimTalkEventHandler singleton, which the detail window raises after a delete, requests the
 * current page again.
 */
using System;
using GroupOffice.AlimTalk.Worker;
using GroupOffice.AlimTalk.TransObject;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using GroupOffice.Util;
using GroupOffice.Config;
using GroupOffice.AlimTalk.Model;
using GroupOffice.Common.BaseWindow;

namespace GroupOffice.AlimTalk {
	public partial class AlimTalkWindow : GroupOffice.Common.BaseWindow.BaseWindow {

		/// <summary>
		/// Number of items requested for each page.
		/// </summary>
		private const int PAGE_OFFSET = 20;

		AlimTalkWindowDataContext mDataCtx = new AlimTalkWindowDataContext();

		AlimTalkPageManager pageManager;

		CompositeCollection alimTalkListDataSource;

		public AlimTalkWindow() {
			InitializeComponent();

			this.DataContext = mDataCtx;
			pageManager = new AlimTalkPageManager(mDataCtx, PrePage, NextPage);

            // The handler is removed on Closed so that the singleton no longer calls back into a
            // closed window.
            AlimTalkEventHandler.Instance().ReLoadEvent += ReloadTalkList;
            this.Closed += (sender, e) => AlimTalkEventHandler.Instance().ReLoadEvent -= ReloadTalkList;
		}

		private void BaseWindow_Loaded(object sender, RoutedEventArgs e) {
			initializeBaseWindow();

			DisableMaximizeButton();
			this.Icon = GroupOffice.Util.ImageUtil.IconToBitmapFram(GroupOffice.Properties.Resources.icon32);
			SetParentWindowSidePosition();

			loadTalkListPage(0);
        }

        /// <summary>
        /// Reloads the page last reported by the page manager, e.g. after a message was deleted in
        /// the detail window.
        /// </summary>
        private void ReloadTalkList()
        {
			loadTalkListPage( pageManager.GetCurruntPage() );
        }

        protected override void SetOnTitleLeft(ContentPresenter presenter)
        {
            SetTitleText(GroupOffice.Properties.Resources.PUBSUB_TALK, presenter);
        }

		#region window event handler

		/// <summary>
		/// * 페이지를 넘겨주는 메소드는 2가지가 있다.
		/// 
		/// 	* 좌/우 Next Button이벤트 처리 메소드
		/// 	* PageComboBox 선택시 넘치는 이벤트 처리 메소드
		/// </summary>
		/// <param name="page"></param>
		private void loadTalkListPage(int page){
			var alimTalkWorker = new AlimTalkWorker();

            alimTalkWorker.CommandComplete += (GroupOffice.Common.CommandResultTO obj) => { 
				if( GroupOffice.Common.GOExCode.SUCCESS.Equals( obj.code ) == true ){
					AlimTalkListTO resultTO = (AlimTalkListTO)obj.obj;

					// An empty page with a positive total means the page is past the end. For
					// example, deleting the only item on page index 2 leaves total 40 with offset
					// 20, so page 1 is requested. The call repeats with smaller pages until one
					// has data.
					if( resultTO.data == null || resultTO.data.Count == 0 ){

						/* 경우 2 page가 초과한 경우.(음수가 된 경우)
						 * Note : 최대의 경우 페이지에서 하나의 톡이 지워진 경우
						 */
						int totalPageCnt = int.Parse( resultTO.page.total );
						if( totalPageCnt > 0 ){
							loadTalkListPage( --page );
						}
						else{
							// A total of zero clears any earlier list, shows the empty layer and
							// hides the paging controls.
							if(alimTalkListDataSource != null)
							{
                                alimTalkListDataSource.Clear();
							}
							/* 경우 1 empty layer is visible
							 * Note: 처음 자신이 톡이 없는 경우
							 */
							_EmptyLayer.Visibility = System.Windows.Visibility.Visible;
							_PagingLayer.Visibility = System.Windows.Visibility.Hidden;

						}

						return;
					}

					_EmptyLayer.Visibility = System.Windows.Visibility.Collapsed;
					_PagingLayer.Visibility = System.Windows.Visibility.Visible;

                    // A new source replaces the old one on each load, and the page info is then
                    // rebuilt from the same response.
                    alimTalkListDataSource = AlimTalkListModel.convertModelFromTO(resultTO).items;

					// bind tath data to list ui
					_AlimTalkList.ItemsSource = alimTalkListDataSource;

					/* 페이지 정보를 초기화 한다.
					 */
					pageManager.InitPageInfo(resultTO);
				}
				else{
                	GroupOffice.Config.GOMsgBox.Show(obj, null);

					GroupOffice.Util.Logger.writeError("loadTalkListPage code=" + obj.code + ", name=" + obj.name + ", message=" + obj.message);
				}
			};

			alimTalkWorker.GetTalkListCommand(page, PAGE_OFFSET);
		}

        private void PageCombo_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            
			// Ignores an empty selection.
			if(StringUtil.isEmpty(PageCombo.SelectedValue) == true)
			{
				return;
			}

			int selectPage = int.Parse( PageCombo.SelectedValue.ToString());
			// Skips a reload when the selected page is the one already shown, such as when the
			// selection is set to the current page.
			if( selectPage == pageManager.GetCurruntPage() ){
				return;
			}

			loadTalkListPage( selectPage );
		}

		private void PrePage_Click(object sender, RoutedEventArgs e) {

			if(pageManager.GetPrePage() >= 0){
				loadTalkListPage( pageManager.GetPrePage() );
			}
		}

		private void NextPage_Click(object sender, RoutedEventArgs e) {
			// Checking for > 0 is enough, because any valid next page is at least 1 and -1 means
			// there is none.
			if(pageManager.GetNextPage() > 0){
				loadTalkListPage( pageManager.GetNextPage() );
			}
		}

		private  void TalkList_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {
			// Only AlimTalkListItem entries open the detail window. The argument order (message
			// id, then company id) matches what AlimTalkDetailWindow.OnBaseWindowParams reads.
			if( _AlimTalkList.SelectedItem != null && _AlimTalkList.SelectedItem.GetType() == typeof(AlimTalkListItem))
			{
				string[] args = new string[2];
				args[0] = ((AlimTalkListItem)_AlimTalkList.SelectedItem).messageId;
				args[1] = ((AlimTalkListItem)_AlimTalkList.SelectedItem).companyId;
				ShowActiveSingleWindow( typeof(AlimTalkDetailWindow), ((AlimTalkListItem)(_AlimTalkList.SelectedItem)).messageId,  args);
			}
			else{
				GroupOffice.Util.Logger.writeError("TalkList_MouseDoubleClick is Item invalid item=" + _AlimTalkList.SelectedItem);
			}

		}

		private void _TalkSend_Click(object sender, RoutedEventArgs e) {
			
			// Opens the write window modelessly, passing this window to its constructor.
			AlimTalkWriteWindow window = new AlimTalkWriteWindow(this);
			window.Show();
		}
		#endregion

		
	}
}
