/*
 * Hosts one attachment-file window per chat, together with a helper that finds or creates such
 * windows. Each window stores its chat identifiers, creates an AttachFileMgt over itself, and tags
 * itself with a name built by GetAttachFileWindowUniqueName. AttachFileWindowManager later scans
 * the application's open windows for that tag, either to reuse a window or to close all of them.
 * On load the window requests the first page of files and on close it tears the manager down; Esc
 * and the close button first go through ProcessClose, which may cancel running work. Clicks on
 * file names, images and buttons either open a file that is already downloaded or queue a download
 * through AttachFileMgt.
 */
using GroupOffice.AttachFile;
using GroupOffice.AttchFile.Model;
using GroupOffice.AttchFile.Worker;
using GroupOffice.Chat.Model;
using GroupOffice.Common;
using GroupOffice.Common.BaseWindow;
using GroupOffice.Config;
using GroupOffice.Define;
using GroupOffice.Properties;
using GroupOffice.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;

namespace GroupOffice.attchFile
{
    public partial class AttachFileWindow : BaseWindow
    {
        string chatRoomName = "";
        public ChatWindowDataContext mDataCtx = null;
        public AttachFileMgt AttachFileManager = null;
        string chatSeq = "";
        ChatType chatType;

        /// <summary>
        /// Returned by GetChatUserSeq and included in the window tag for chat types other than
        /// room.
        /// </summary>
        private string chatUserSeq = string.Empty;
        public string GetChatUserSeq(){
            return chatUserSeq;
        }
        /// <summary>
        /// Leaves mDataCtx null; only the chatType argument is kept.
        /// </summary>
        public AttachFileWindow(Window parent, ChatType chatType, string chatSeq, string chatRoomName, string chatUserSeq)
        {
            InitializeComponent();
            this.chatRoomName = chatRoomName;
            this.chatUserSeq = chatUserSeq;
            mParentWindow = parent;
            this.chatSeq = chatSeq;
            this.chatType = chatType;
            AttachFileManager = new AttachFileMgt(this);
            // GetAttachFileWindow and AllCloseAttachFileWindow match against this tag, so it must
            // be built from the same chatType, chatSeq and chatUserSeq the window is looked up
            // with.
            Tag = AttachFileWindowManager.GetAttachFileWindowUniqueName(chatType, chatSeq, chatUserSeq);
        }

        /// <summary>
        /// Used by ShowAttachFileWindow. Here the chat type comes from the data context, and the
        /// context is kept in mDataCtx.
        /// </summary>
        public AttachFileWindow(Window parent, ChatWindowDataContext dataCtx, string chatSeq, string chatRoomName, string chatUserSeq)
        {
            InitializeComponent(); 
            this.chatRoomName = chatRoomName;
            this.chatUserSeq = chatUserSeq;
            mParentWindow = parent;
            this.chatSeq = chatSeq;
            chatType = dataCtx.mChatType;
            AttachFileManager = new AttachFileMgt(this);
            mDataCtx = dataCtx;
            Tag = AttachFileWindowManager.GetAttachFileWindowUniqueName(mDataCtx.mChatType, chatSeq, chatUserSeq);
        }

        /// <summary>
        /// The first list request is made only after the base window has been set up and positioned
        /// beside its parent.
        /// </summary>
        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            initializeBaseWindow();
            SetParentWindowSidePosition();
            DisableMaximizeButton();
            AttachFileManager.InitializeAttachFileList(this.chatUserSeq, this.chatType);
        }

        private void BaseWindow_Closed(object sender, EventArgs e)
        {
            // Runs on every close path, including closes confirmed through ProcessClose.
            AttachFileManager.DestroyMgt();
        }

        /// <summary>
        /// Esc and the close button both close the window only when ProcessClose returns true.
        /// </summary>
        protected override void EscCloseEvent(object sender, KeyEventArgs e)
        {
            if(ProcessClose()){
                Close();
            }
        }

        protected override void WindowCloseClick(object sender, RoutedEventArgs e)
        {
            if (ProcessClose())
            {
                base.WindowCloseClick(sender, e);
            }
        }

        /// <summary>
        /// Returns false only when work is running and the user answers No. Otherwise any running
        /// work is cancelled and true is returned, and CancelAllWorkinProcess is called even when
        /// nothing is reported as working.
        /// </summary>
        private bool ProcessClose()
        {
            bool isClose = true;
            if (AttachFileManager.isWorkingProcess())
            {
                if (GOMsgBox.Show(Properties.Resources.LAB_ALIM, Properties.Resources.ALERT_EXIST_ATTACH_WORK, MsgBoxButtonType.YESNO, this).Value)
                {
                    AttachFileManager.CancelAllWorkinProcess();
                }
                else
                {
                    isClose = false;
                }
            }
            else
            {
                AttachFileManager.CancelAllWorkinProcess();
            }
            return isClose;
        }

        protected override void SetOnTitleCenter(ContentPresenter presenter)
        {
            SetTitleText(chatRoomName, presenter, "#768ba2");
        }

        /// <summary>
        /// Requests the next page with the same user sequence and chat type as the first load.
        /// </summary>
        private void AttachMore_Button_Click(object sender, RoutedEventArgs e)
        {
            AttachFileManager.MoreAttachFileList(chatUserSeq, chatType);
        }

        /// <summary>
        /// When the item records a local file path, it tries to open that path under the configured
        /// download folder. If the shell cannot start it, the Win32Exception is logged and the file
        /// is queued for download again. Items without a path go straight to the download queue.
        /// </summary>
        public void DownFileName_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AttachFileSpeech tag=(AttachFileSpeech)((TextBlock)sender).Tag;
            if (tag!=null && tag.uploadFile != null && tag.uploadFile.attFilePath != null && !tag.uploadFile.attFilePath.Equals(""))
            {
                try{
                    System.Diagnostics.Process.Start(ApplicationConfigData.GetConfig().GetDownloadPath() + @"\" + tag.uploadFile.attFilePath);
                }catch(System.ComponentModel.Win32Exception ex){
                    Logger.writeError("AttachFileWindow/DownFileName_MouseLeftButtonUp Win32Exception=" + ex.Message);
                    AttachFileManager.DownloadFileEnQueue(tag.uploadFile.attId, tag.messageId, tag.uploadFile.attName, Chat.FileDownType.DOWNFILE);
                }
            }
            else
            {
                AttachFileManager.DownloadFileEnQueue(tag.uploadFile.attId, tag.messageId, tag.uploadFile.attName, Chat.FileDownType.DOWNFILE);
            }
        }

        public void AttachFileDownload_Click(object sender, RoutedEventArgs e)
        {
            AttachFileSpeech tag = ((Button)sender).Tag as AttachFileSpeech;
            // Always queues a download, even when a local copy is recorded.
            AttachFileManager.DownloadFileEnQueue(tag.uploadFile.attId, tag.messageId, tag.uploadFile.attName, Chat.FileDownType.DOWNFILE);
        }

        public void FileDownCancel_Click(object sender, RoutedEventArgs e)
        {
            AttachFileSpeech tag = ((Button)sender).Tag as AttachFileSpeech;
            // Cancellation is keyed by the item's messageId.
            AttachFileManager.DownFileCancel(tag.messageId);
        }

        /// <summary>
        /// Opens a folder in the shell. An AttachFileSpeech tag, or a computed path that ends up
        /// null or empty, falls back to the configured download folder.
        /// </summary>
        public void FolderOpen_Click(object sender, RoutedEventArgs e)
        {
            string path="";
            if (((Button)sender).Tag.GetType() == typeof(AttachFileSpeech))
            {
                path = ApplicationConfigData.GetConfig().GetDownloadPath();
            }
            else
            {
                AttachFileSpeech tag = (AttachFileSpeech)((Button)sender).Tag;
                path = StringUtil.getPathExtractFromFilePath(tag.uploadFile.attFilePath);
            }
            if(path==null || path.Equals("")){
                path = ApplicationConfigData.GetConfig().GetDownloadPath();
            }
            System.Diagnostics.Process.Start(path);
        }

        internal void BubbleAttImage_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Images whose tag is null or not an AttachFileSpeech are ignored.
            if (((Image)sender).Tag == null)
            {
                return;
            }
            if (((Image)sender).Tag.GetType() == typeof(AttachFileSpeech))
            {
                AttachFileSpeech tag = ((Image)sender).Tag as AttachFileSpeech;
                showAttachFile(tag);
            }
        }

        private void attach_file_name_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if(((TextBlock)sender).Tag==null){
                return;
            }
            if(((TextBlock)sender).Tag.GetType()==typeof(AttachFileSpeech)){
                AttachFileSpeech tag=((TextBlock)sender).Tag as AttachFileSpeech;
                showAttachFile(tag);
            }
        }

        /// <summary>
        /// Uses the same open-or-download rule as DownFileName_MouseLeftButtonUp: the file is
        /// opened from downloadPath\attFilePath, and an empty path or a Win32Exception from the
        /// shell leads to a fresh download request.
        /// </summary>
        private void showAttachFile(AttachFileSpeech afs)
        {
            if (afs != null && afs.uploadFile != null && afs.uploadFile.attFilePath != null && !afs.uploadFile.attFilePath.Equals(""))
            {
                try{
                    System.Diagnostics.Process.Start(ApplicationConfigData.GetConfig().GetDownloadPath() + @"\" + afs.uploadFile.attFilePath);
                }catch(System.ComponentModel.Win32Exception ex){
                    Logger.writeError("AttachFileWindow/showAttachFile Win32Exception=" + ex.Message);
                    AttachFileManager.DownloadFileEnQueue(afs.uploadFile.attId, afs.messageId, afs.uploadFile.attName, Chat.FileDownType.DOWNFILE);
                }
            }
            else
            {
                AttachFileManager.DownloadFileEnQueue(afs.uploadFile.attId, afs.messageId, afs.uploadFile.attName, Chat.FileDownType.DOWNFILE);
            }
        }
    }

    public class AttachFileWindowManager
    {
        /// <summary>
        /// Room windows are keyed by chat type and chatSeq only, while other chat types also append
        /// chatUserSeq. For example, a room with chatSeq "12" gives "AFW-" plus the room
        /// description plus "12", whatever the user sequence.
        /// </summary>
        public static string GetAttachFileWindowUniqueName(ChatType chatType, string chatSeq, string chatUserSeq)
        {
            if(chatType==ChatType.room){
                return "AFW-" + DefineString.GetDescription<ChatType>(chatType) + chatSeq;
            }else{
                return "AFW-" + DefineString.GetDescription<ChatType>(chatType) + chatSeq + chatUserSeq;
            }
        }

        /// <summary>
        /// Returns true when a new window was created and shown. Returns false when an existing
        /// window was found, restored to the normal state and activated.
        /// </summary>
        internal bool ShowAttachFileWindow(Window parent, ChatWindowDataContext mDataCtx, string chatRoomName, string chatUserSeq)
        {
            bool isNewCreate = false;
            AttachFileWindow afw = GetAttachFileWindow(mDataCtx.mChatType, mDataCtx.ChatSeq, chatUserSeq);
            if (afw == null)
            {
                isNewCreate = true;
                afw = new AttachFileWindow(parent, mDataCtx, mDataCtx.ChatSeq, chatRoomName, chatUserSeq);
                afw.Show();
                afw.Focus();
                afw.Activate();
            }
            else
            {
                afw.WindowState = WindowState.Normal;
                afw.Activate();
                afw.Focus();
            }
            return isNewCreate;
        }

        /// <summary>
        /// Scans every open application window and returns the first whose Tag string equals the
        /// computed name, or null when none matches.
        /// </summary>
        public static AttachFileWindow GetAttachFileWindow(ChatType chatType, string chatSeq, string chatUserSeq)
        {
            AttachFileWindow afw = null;
            foreach (Window item in System.Windows.Application.Current.Windows)
            {
                if (item.Tag != null && item.Tag.ToString().Equals(GetAttachFileWindowUniqueName(chatType, chatSeq, chatUserSeq)))
                {
                    afw = (AttachFileWindow)item;
                    break;
                }
            }
            return afw;
        }

        /// <summary>
        /// Closes every window whose Tag contains "AFW-", the prefix used by
        /// GetAttachFileWindowUniqueName. Any exception stops the loop and is only logged.
        /// </summary>
        public static void AllCloseAttachFileWindow()
        {
            try
            {
                foreach (Window item in System.Windows.Application.Current.Windows)
                {
                    if (item.Tag != null && item.Tag.ToString().Contains("AFW-"))
                    {
                        item.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.writeError("AllCloseImageAttachFileWindow Exception " + ex.Message);
            }
        }
    }
}
