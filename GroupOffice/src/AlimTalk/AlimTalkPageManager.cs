/*
 * Keeps the paging state of the talk list. It derives the page count from the total and offset
 * strings in a list response and fills the pager entries. It tracks the zero-based current page
 * and enables or disables the previous and next buttons to match. InitPageInfo must run after each
 * loaded page before the getters give current values.
 */
using System.Windows.Controls;
using GroupOffice.AlimTalk.Model;
using GroupOffice.AlimTalk.TransObject;

namespace GroupOffice.AlimTalk {
    class AlimTalkPageManager {

		AlimTalkWindowDataContext mDataCtx;

		int curpage;
		int maxpage;

		Button prePageButton;
		Button nextPageButton;

		public AlimTalkPageManager( AlimTalkWindowDataContext context, Button prePage, Button nextPage){
            mDataCtx = context;
			prePageButton = prePage;
			nextPageButton = nextPage;
		}

		public void InitPageInfo(AlimTalkListTO talkListTO){
			mDataCtx.TotalCount = "(" + talkListTO.page.total + ")";
			// Ceiling division, e.g. total 45 and offset 20 give 2 with remainder 5, so 3 pages.
			// An offset of "0" throws DivideByZeroException, and non-numeric text throws
			// FormatException.
			maxpage = int.Parse(talkListTO.page.total) / int.Parse(talkListTO.page.offset);
			if(int.Parse(talkListTO.page.total) % int.Parse(talkListTO.page.offset) > 0)
			{
				maxpage ++;
			}

			mDataCtx.Pager.Clear();
			for( int i = 0; i < maxpage; i ++){
				PageComboData data = new PageComboData();
				// The display is one-based ("1/3 Page") while the value is the zero-based index
				// that is requested from the worker.
				data.display = (i + 1) + "/" + maxpage + " Page";
				data.value = i + "";

				mDataCtx.addPage(data);
			}

			// The current page is taken from the response rather than from the requested page.
			curpage = int.Parse(talkListTO.page.page);
			mDataCtx.SelectdPage = talkListTO.page.page;

			SetPageButtonStatus();
        }

		/// <summary>
		/// With maxpage 3: curpage 0 enables only next, curpage 1 enables both, curpage 2 enables
		/// only previous.
		/// </summary>
		private void SetPageButtonStatus(){
			if( maxpage == 1 ){
				prePageButton.IsEnabled = false;
				nextPageButton.IsEnabled = false;
			}
			else if( curpage == 0 ){
				prePageButton.IsEnabled = false;
				nextPageButton.IsEnabled = true;
			}
			else if( curpage != 0 && curpage < maxpage -1 ){
				prePageButton.IsEnabled = true;
				nextPageButton.IsEnabled = true;
			}
			else if( curpage != 0 && curpage == maxpage -1 ){
				prePageButton.IsEnabled = true;
				nextPageButton.IsEnabled = false;
			}
		}

		public int GetCurruntPage(){
			return curpage;
		}

		/// <summary>
		/// Returns -1 as "no page" on the first page; GetNextPage does the same on the last.
		/// </summary>
		public int GetPrePage(){
			if(curpage > 0)
			{
				return curpage -1;
			}

			return -1;
		}

		public int GetNextPage(){
			if(curpage < maxpage -1)
			{
				return curpage + 1;
			}

			return -1;
		}
	}
}
