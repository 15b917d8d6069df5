/*
 * Small popup that shows an incoming chat message or a notification at the lower right of the work
 * area and closes itself after five seconds. One of the SetNotiObjetct overloads fills the texts
 * and keeps the source object. A left click closes the popup and opens the matching chat window or
 * received note.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using GroupOffice.Chat;
using GroupOffice.Chat.TransObject;
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.Define;
using GroupOffice.NoteMail;
using GroupOffice.Service.TransObject;
using GroupOffice.Util;
using Res = GroupOffice.Properties.Resources;

namespace GroupOffice.Main
{
    /// <summary>
    /// 받은 메시지 / 알림 팝업 (화면 오른쪽 아래, 잠시 후 닫힘). 누르면 해당 대화창이나 쪽지를 연다.
    /// </summary>
    public partial class TaskNotifierView : Window
    {
        private const int SHOW_SECONDS = 5;
        private ChatMessageTO mChatMessageTO;
        private NotiMessageTO mNotiMessageTO;
        private DispatcherTimer mTimer;

        public TaskNotifierView()
        {
            InitializeComponent();
        }

        public void SetNotiObjetct(ChatMessageTO chatMessageTO)
        {
            mChatMessageTO = chatMessageTO;
            _Title.Text = chatMessageTO.from.userName + " " + Res.LAB_FROM_MESSAGE;
            // For a file message the file name is shown in place of the message text.
            _Message.Text = chatMessageTO.file != null ? chatMessageTO.file.fileName : chatMessageTO.message;
            if (!StringUtil.isEmpty(chatMessageTO.from.userImg))
            {
                // The sender's image path is made absolute by prefixing the default server URL.
                _Image.Source = new BitmapImage(new Uri(UrlManager.getDefaultServerURL() + chatMessageTO.from.userImg));
            }
        }

        public void SetNotiObjetct(NotiMessageTO notiMessageTO)
        {
            mNotiMessageTO = notiMessageTO;
            _Title.Text = Res.LAB_ALIM;
            _Message.Text = notiMessageTO.message;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Positioned in Loaded, once ActualWidth and ActualHeight are known, with a 4-pixel
            // margin from the work area's right and bottom edges.
            Left = SystemParameters.WorkArea.Right - ActualWidth - 4;
            Top = SystemParameters.WorkArea.Bottom - ActualHeight - 4;

            mTimer = new DispatcherTimer();
            mTimer.Interval = TimeSpan.FromSeconds(SHOW_SECONDS);
            // Stopping the timer in its own tick keeps it from firing again after the window
            // closes.
            mTimer.Tick += delegate { mTimer.Stop(); Close(); };
            mTimer.Start();
        }

        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The timer is stopped first so its tick cannot run after the click has closed the
            // window.
            mTimer.Stop();
            Close();
            if (mChatMessageTO != null)
            {
                ShowChatWindow(mChatMessageTO);
            }
            else if (mNotiMessageTO != null && NotiMessageTO.TYPE_NOTE.Equals(mNotiMessageTO.type.ToUpper()))
            {
                // A chat message takes precedence. A notification opens a note only when its
                // uppercased type equals TYPE_NOTE; any other type just closes the popup.
                NoteWindowCallManager.GetInstance().callRecvNoteMail(mNotiMessageTO.linkUrl);
            }
        }

        /// <summary>
        /// 메시지가 온 대화창 (ChatMessageDispatcher 가 연 창)을 앞으로 가져온다.
        /// </summary>
        private void ShowChatWindow(ChatMessageTO cmto)
        {
            string subtype = cmto.subtype.ToUpper();
            ChatWindow cw;
            // Group messages find the room window by the target sequence, and pubsub messages by
            // the target plus the user id for the sender's company, which is empty if the company
            // is unknown. Other messages use the sender and target sequences.
            if (ChatMessageTO.SUBTYPE_GROUP.Equals(subtype))
            {
                cw = ChatWindowManager.GetChatWindow(ChatType.room, cmto.toSeq, cmto.toSeq);
            }
            else if (ChatMessageTO.SUBTYPE_PUBSUB.Equals(subtype))
            {
                CompanyInfo ci = ApplicationCommonData.data.GroupCompany.GetCompanyInfo(cmto.from.companyId);
                cw = ChatWindowManager.GetChatWindow(ChatType.pubsub, cmto.toSeq, ci != null ? ci.UserId : "");
            }
            else
            {
                cw = ChatWindowManager.GetChatWindow(ChatType.single, cmto.from.userSeq, cmto.toSeq);
            }
            // If no window is found nothing opens; a found window is shown, restored from
            // minimized and brought to the front.
            if (cw != null)
            {
                cw.Show();
                cw.WindowState = WindowState.Normal;
                cw.Activate();
            }
        }
    }
}
