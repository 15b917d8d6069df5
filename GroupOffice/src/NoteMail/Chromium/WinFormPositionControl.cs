/*
 * Places a note window beside the WPF main window with the tops aligned: to its right, or to its
 * left when the right edge would pass the virtual screen. It does nothing when there is no main
 * window.
 */
using System.Windows;

namespace GroupOffice.NoteMail.Chromium
{
    /// <summary>
    /// WinForm 쪽지 창의 위치 : 메인 창 오른쪽 옆, 화면을 넘으면 왼쪽 옆
    /// </summary>
    public class WinFormPositionControl
    {
        public void SetParentWindowSidePosition(NoteMailChromWindow window)
        {
            Window main = Application.Current == null ? null : Application.Current.MainWindow;
            if (main == null)
            {
                return;
            }

            int left = (int)(main.Left + main.ActualWidth);
            if (left + window.Width > SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth)
            {
                // E.g. main Left 100, width 800, window width 400, screen right edge 1200: 900 +
                // 400 passes 1200, so left becomes 100 - 400 = -300.
                left = (int)main.Left - window.Width;
            }
            window.Left = left;
            window.Top = (int)main.Top;
        }
    }
}
