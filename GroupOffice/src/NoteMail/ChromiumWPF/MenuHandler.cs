using CefSharp;

namespace GroupOffice.NoteMail.ChromiumWPF
{
    /// <summary>
    /// 쪽지 창의 크로미움 오른쪽 클릭 메뉴를 보이지 않게 한다.
    /// </summary>
    public class MenuHandler : IContextMenuHandler
    {
        public void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            // Clearing the model before it is shown leaves no items, so no context menu appears.
            model.Clear();
        }
    }
}
