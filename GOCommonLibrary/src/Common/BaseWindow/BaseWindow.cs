/*
 * Gives every window a common style, loaded once from a XAML resource dictionary, and then wires
 * the templated title bar for dragging, the close button and the left title area. Subclasses
 * customize it by overriding SetOnTitleLeft and WindowCloseClick. The partial hooks
 * OnInitializeBaseWindow and GetParentWindowBounds let another part of the class extend
 * initialization and adjust the centering bounds. initializeBaseWindow looks up template parts, so
 * a subclass must call it only after the template has been applied, for example in its Loaded
 * handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GroupOffice.Common.BaseWindow
{
    /// <summary>
    /// 모든 창의 기본 클래스: 타이틀바(BaseWindow.xaml 스타일)와 닫기 버튼, 부모 창 기준 위치
    /// GroupOffice 전용 부분은 GroupOffice/src/Common/BaseWindow/BaseWindow.cs (partial)
    /// </summary>
    public partial class BaseWindow : Window
    {
        /// <summary>
        /// Shared by all windows: the first constructor loads the dictionary and later constructors
        /// reuse it.
        /// </summary>
        private static ResourceDictionary mBaseWindowResource;

        protected Window mParentWindow;

        public BaseWindow()
        {
            if (mBaseWindowResource == null)
            {
                // The relative pack URI names this class's own assembly, so the XAML is resolved
                // from this library rather than from the entry assembly.
                mBaseWindowResource = (ResourceDictionary)Application.LoadComponent(new Uri("/" + typeof(BaseWindow).Assembly.GetName().Name
                    + ";component/Common/BaseWindow/BaseWindow.xaml", UriKind.Relative));
            }
            Style = (Style)mBaseWindowResource["BaseWindowStyle"];
        }

        // 템플릿이 적용된 뒤(Loaded) 각 창이 호출: 타이틀바 이동, 닫기 버튼, 타이틀 내용
        protected void initializeBaseWindow()
        {
            ((FrameworkElement)GetTemplateChild("_TitleBar")).MouseLeftButtonDown += TitleBar_MouseLeftButtonDown;
            ((Button)GetTemplateChild("_CloseButton")).Click += WindowCloseClick;
            // The subclass fills the title area only after the drag and close handlers are
            // attached; the partial hook runs last.
            SetOnTitleLeft((ContentPresenter)GetTemplateChild("_TitleLeftContent"));
            OnInitializeBaseWindow();
        }

        /// <summary>
        /// A partial method: if no part of the class supplies a body, the compiler removes both the
        /// declaration and the call.
        /// </summary>
        partial void OnInitializeBaseWindow();

        /// <summary>
        /// Receives the parent's bounds, or Rect.Empty, and may change them; if Rect.Empty comes
        /// back, the window is centered on the work area.
        /// </summary>
        partial void GetParentWindowBounds(ref Rect bounds);

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left mouse button to be held down, and this handler only runs
            // on a left-button press.
            DragMove();
        }

        /// <summary>
        /// By default the title area is left empty.
        /// </summary>
        protected virtual void SetOnTitleLeft(ContentPresenter presenter)
        {
        }

        /// <summary>
        /// Subclasses may override this to replace or guard the default close.
        /// </summary>
        protected virtual void WindowCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// White, vertically centered text that is cut with an ellipsis when the title is wider
        /// than the area.
        /// </summary>
        protected void SetTitleText(string title, ContentPresenter presenter)
        {
            TextBlock text = new TextBlock();
            text.Text = title;
            text.Foreground = Brushes.White;
            text.VerticalAlignment = VerticalAlignment.Center;
            text.TextTrimming = TextTrimming.CharacterEllipsis;
            presenter.Content = text;
        }

        // 부모 창(없으면 작업 영역) 가운데에 위치
        protected void SetParentWindowCenterPosition()
        {
            // mParentWindow takes priority over Owner; a hidden or minimized parent is ignored, so
            // its bounds are not used.
            Rect bounds = Rect.Empty;
            Window parent = mParentWindow != null ? mParentWindow : Owner;
            if (parent != null && parent.IsVisible && parent.WindowState != WindowState.Minimized)
            {
                bounds = new Rect(parent.Left, parent.Top, parent.ActualWidth, parent.ActualHeight);
            }
            GetParentWindowBounds(ref bounds);
            if (bounds.IsEmpty)
            {
                bounds = SystemParameters.WorkArea;
            }

            // Example: a parent at Left 100 that is 800 wide and a window with ActualWidth 300
            // give Left = 100 + (800 - 300) / 2 = 350. Top is computed the same way from the
            // heights.
            Left = bounds.Left + (bounds.Width - ActualWidth) / 2;
            Top = bounds.Top + (bounds.Height - ActualHeight) / 2;
        }
    }
}
