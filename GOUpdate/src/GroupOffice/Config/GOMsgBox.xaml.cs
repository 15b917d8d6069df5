using System.Windows;
using System.Windows.Controls;
using GroupOffice.Common;
using GroupOffice.Common.Sqlite;
using GroupOffice.Common.BaseWindow;

namespace GroupOffice.Config
{
    /// <summary>
    /// MessageBox 클래스 기본 스킨에서 Button GOMsgBox.Close 사용시
    /// OK 버튼 클릭이벤트 GOMsgBox.Click 처리 후 GOMsgBox.xaml.cs의 OK_Click에서 Close 처리 
    /// </summary>
    public partial class GOMsgBox : GroupOffice.Common.BaseWindow.BaseWindow
    {
        private string title;
        private MsgBoxButtonType ButtonType;
        //버튼타입 선언


        //메시지 창 생성자
        public GOMsgBox(string title, MsgBoxButtonType type)
        {
            //사용자가 정해준 타이틀 값을 지닌다.
            this.title = title;
            //사용자가 정해준 버튼유형을 지닌다.
            
            ButtonType = type;
            InitializeComponent();
        }

        //Window보여지기 전 실행되는 메서드
        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            initializeBaseWindow();
            //선언되어있는 그리드버튼 타입선언
            Grid ButtonGrid = null;
            // Only OK and YESNO attach a button grid. Any other type leaves ButtonGrid null, so
            // the presenter shows no buttons.
            if (ButtonType == MsgBoxButtonType.OK)
            {
                //사용자가 입력해준 MessageBox의 버튼 타입에 따라 버튼결정
                ButtonGrid = (Grid)FindResource("OK");
                // The resource keys "OK" and "YESNO" and the button names "_OK", "Yes" and "No"
                // must match the XAML. If a name does not match, the lookup returns null and the
                // Click line below throws.
                Button OK = (Button)LogicalTreeHelper.FindLogicalNode(ButtonGrid, "_OK");
                //클릭이벤트 핸들러에 OK_Click이벤트를 핸들러해서 넘김.
                OK.Click += new RoutedEventHandler(OK_Click);

            }
            else if (ButtonType == MsgBoxButtonType.YESNO)
            {
                ButtonGrid = (Grid)FindResource("YESNO");
                Button Yes = (Button)LogicalTreeHelper.FindLogicalNode(ButtonGrid, "Yes");
                Button No = (Button)LogicalTreeHelper.FindLogicalNode(ButtonGrid, "No");

                Yes.Click += new RoutedEventHandler(Yes_Click);
                No.Click += new RoutedEventHandler(No_Click);
            }

            ButtonPresenter.Content = ButtonGrid;
            SetParentWindowCenterPosition();
        }

        //OK버튼 클릭시
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false.
            this.Close();
        }


        // Yes 버튼 클릭시 DialogResult를 true로 선언(yesno타입창을 true값을 부여)
        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog also closes it.
            DialogResult = true;
        }

        // No 버튼 클릭시 DialogResult를 false로 선언(yesno타입창을 false값을 부여)
        private void No_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }


        //사용자가 정해준 값을 넣어줌.
        protected override void SetOnTitleLeft(ContentPresenter presenter)
        {
            SetTitleText(title, presenter);
            base.SetOnTitleLeft(presenter);
        }
       
        public static bool? Show(string title, string msg, MsgBoxButtonType type)
        {
            GOMsgBox mbox = new GOMsgBox(title, type);
            // The text is set before ShowDialog, because ShowDialog blocks until the box closes.
            mbox._Msg.Text = msg;
            // Returns true only for Yes. OK, No and closing the box return false.
            return mbox.ShowDialog();
        }


        public static bool? Show(string msg)
        {
            return GOMsgBox.Show(GOUpdate.Properties.Resources.LAB_ALIM, msg, MsgBoxButtonType.OK);
        }


        public static bool? Show(BaseTransObject msg)
        {
            // Example: code "E01" and message "fail" are shown as "[E01]fail".
            return GOMsgBox.Show("[" + msg.code + "]" + msg.message);
        }

        public static bool? Show(CommandResultTO obj)
        {
            return GOMsgBox.Show("[" + obj.code + "]" + obj.message);
        }

        public static bool? Show(SqliteResultTO obj)
        {
            return GOMsgBox.Show("[" + obj.code + "]" + obj.message);
        }

        public static bool? Show(GOException obj)
        {
            return GOMsgBox.Show("[" + obj.GoCode + "]" + obj.GoMessage);
        }
    }


    //버튼 타입 enum
    public enum MsgBoxButtonType
    {
        OK=0, OKCANCEL=1, YES=2, YESNO=3
    }
}
