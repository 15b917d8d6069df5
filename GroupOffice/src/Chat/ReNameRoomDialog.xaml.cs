/*
 * Dialog that lets the user rename a chat room and sends the new name through a ChatWorker. The
 * constructor stores the room, user and chat type and seeds a RoomNameContext. On load that
 * context becomes the window's DataContext, so the text box binds to RoomName. Confirm, or Return
 * in the host, rejects a blank name and otherwise starts the rename command, and the completion
 * callback closes the dialog. Callers read roomName after the dialog closes, and it holds the new
 * name only when the server reports success.
 */
using System.Windows;
using System.Windows.Input;
using GroupOffice.Chat.Worker;
using GroupOffice.Common;
using GroupOffice.Common.BaseWindow;
using GroupOffice.Config;
using GroupOffice.Define;
using GroupOffice.Util;
using Res = GroupOffice.Properties.Resources;
using Color = System.Windows.Media.Color;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Brushes = System.Windows.Media.Brushes;
using System.Windows.Controls;

namespace GroupOffice.Chat
{
    public partial class ReNameRoomDialog : BaseWindow
    {
        #region # declare(s)

        private ChatType chatType;
        private RoomNameContext dataContext = new RoomNameContext();
        /// <summary>
        /// Set only on a successful rename; it stays empty otherwise.
        /// </summary>
        public string roomName = string.Empty;

        string userSeq;
        string chatSeq;

        #endregion # declare(s)

        #region # constructor

        public ReNameRoomDialog(string existRoomName, string userSeq, string chatSeq, ChatType chatType)
        {
            // Names longer than 50 characters are passed to StringUtil.ellipsis with 47 before
            // being shown.
            if (existRoomName.Length > 50)
            {
                existRoomName = StringUtil.ellipsis(existRoomName, 47);
            }
            dataContext.RoomName = existRoomName;

            this.userSeq = userSeq;
            this.chatSeq = chatSeq;
            this.chatType = chatType;

            InitializeComponent();
        }

        #endregion # constructor

        #region # method(s)

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            initializeBaseWindow();
            this.DisableMaximizeButton();

            this.Icon = ImageUtil.IconToBitmapFram(Res.icon32, 0);
            this.DataContext = dataContext;

            // Shows the starting count before any text change fires, so a 12-character name reads
            // 12/50.
            setRoomNameLengthText(dataContext.RoomName.Length);
            SetParentWindowCenterPosition();
        }

        protected override void SetOnTitleLeft(System.Windows.Controls.ContentPresenter presenter)
        {
            SetTitleText(Res.LAB_ROOM_RENAME_TITLE, presenter);
        }

        private void _Confirm_Click(object sender, RoutedEventArgs e)
        {
            // Trimming makes a name of only spaces count as empty, so it shows a message and keeps
            // the dialog open.
            if (dataContext.RoomName.Trim().Length == 0)
            {
                GOMsgBox.Show(Res.LAB_NEED_ROOMNAME, this);
                return;
            }

            SetRoomName();
        }

        private void _Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        protected override void EscCloseEvent(object sender, KeyEventArgs e)
        {
            DialogResult = false;
        }

        private void _Host_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                _Confirm_Click(sender, e);
            }
        }

        #endregion # method(s)

        #region # Worker method(s)

        private void SetRoomName()
        {
            ChatWorker worker = new ChatWorker();

            if (worker != null)
            {
                worker.ClearCommandCompleteDelegate();
            }

            worker = new ChatWorker();

            worker.CommandComplete += delegate(CommandResultTO obj)
            {
                CommandResultTO to = obj;
                if (to.code.Equals(Common.GOExCode.SUCCESS))
                {
                    // The refresh key is the chat type's text joined directly to the chat
                    // sequence.
                    ChatEventHandler.Instance().notyReflashRecentChatPage(chatType + chatSeq);

                    if (Logger.isDebug())
                    {
                        Logger.writeDebug("ReNameRoomDialog/SetRoomName CommandResultTO[", to.ToString(), "]");
                    }

                    roomName = dataContext.RoomName;
                    DialogResult = true;
                }
                else
                {
                    if (Logger.isDebug())
                    {
                        Logger.writeDebug("ReNameRoomDialog/SetRoomName CommandResultTO[", to.ToString(), "]");
                    }
                    // A failed rename also closes the dialog with DialogResult true, but roomName
                    // stays unchanged.
                    DialogResult = true;
                }
            };

            // The handler is subscribed before the command is sent, since that callback is what
            // closes the dialog.
            worker.SetRoomReNameCommand(chatSeq, dataContext.RoomName, userSeq, chatType);
        }

        private void _RoomName_TextChangeEvent(object sender, TextChangedEventArgs e)
        {
            setRoomNameLengthText(((TextBox)sender).Text.Length);
        }

        private void setRoomNameLengthText(int currentLength)
        {
            // Shows the current length against the 50-character limit, for example 7/50.
            TextLength.Text = currentLength + "/50";
        }

        #endregion # Worker method(s)
    }

    /// <summary>
    /// Bindable holder for the room name; each assignment raises PropertyChanged for RoomName so
    /// bound controls refresh.
    /// </summary>
    public class RoomNameContext : DataContextBase
    {
        private string roomName = "";

        public string RoomName
        {
            get { return roomName; }
            set
            {
                roomName = value;
                OnPropertyChanged("RoomName");
            }
        }
    }
}
