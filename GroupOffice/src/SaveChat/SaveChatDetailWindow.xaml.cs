/*
 * Shows one saved chat, chosen by id. The constructor starts a SQLite task whose completion
 * callback fills the content box and window title, or logs the error, shows a message and closes
 * the window. The loaded model is kept in a field, and the edit-title, save-to-file and delete
 * handlers all read it, so those buttons depend on that load having succeeded. Title edits open a
 * modal SaveChatWindow and read its result back. A successful delete is reported through
 * SaveChatEventHandler and then closes this window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GroupOffice.Common;
using GroupOffice.Common.BaseWindow;
using GroupOffice.Common.Control;
using GroupOffice.Common.Sqlite;
using GroupOffice.Config;
using GroupOffice.Properties;
using GroupOffice.SaveChat.Data;
using GroupOffice.SaveChat.Model;
using GroupOffice.SaveChat.Worker;
using GroupOffice.Util;

namespace GroupOffice.SaveChat
{
    /// <summary>
    /// SaveChatDetailWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SaveChatDetailWindow : BaseWindow
    {
        string saveChatId;

        /// <summary>
        /// Set only by a successful load; holds the content, title and SaveAt value used by the
        /// button handlers.
        /// </summary>
        SaveChatDetailModel saveChatDetailData;
        /// <summary>
        /// Captured in SetOnTitleLeft so later title changes, after loading or after an edit, can
        /// be written into the same title area.
        /// </summary>
        private ContentPresenter titlePresenter;

        public SaveChatDetailWindow(string id)
        {
            InitializeComponent();
            this.saveChatId = id;

            // The load is started here, so content and title appear only once the task's
            // completion callback has run.
            GetSaveChatDetail(id);
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.initializeBaseWindow();
            this.Icon = ImageUtil.IconToBitmapFram(Properties.Resources.icon32);
        }

        protected override void SetOnTitleLeft(ContentPresenter presenter)
        {
            titlePresenter = presenter;
            this.Title = Properties.Resources.LAB_SAVECHAT_DETAIL;
            SetTitleText(Properties.Resources.LAB_SAVECHAT_DETAIL, presenter);
        }

        protected override void EscCloseEvent(object sender, KeyEventArgs e)
        {
            this.Close();
        }

        private void GetSaveChatDetail(string id)
        {
            SaveChatSqliteTask task = new SaveChatSqliteTask();
            task.delegateTaskComplete += (obj) =>
            {
                SqliteResultTO resultTO = obj as SqliteResultTO;
                // On failure the window cannot show anything useful, so it warns and closes itself
                // instead of staying open empty.
                if (resultTO.code.Equals(GOExCode.SUCCESS))
                {
                    saveChatDetailData = (SaveChatDetailModel)resultTO.obj;

                    _Content.Text = saveChatDetailData.Content;

                    // The custom title area and the Window.Title are both updated, so the caption
                    // and the taskbar text match the saved chat's title.
                    SetTitleText(saveChatDetailData.Title, titlePresenter);

                    Title = saveChatDetailData.Title;


                }
                else
                {
                    Logger.writeError("SaveChatDetailWindow/GetSaveChatDetail fail " + "code=" + resultTO.code + ", message=" + resultTO.message);
                    GOMsgBox.Show(Properties.Resources.MSG_SAVECHAT_LOAD_FAIL, this);
                    Close();
                }
            };

            task.GetSaveChatDetail(id);
        }

        private void EditTitle_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog is modal, so the next line runs only after the edit window closes.
            // GetEditTitle returns the title passed in unless a non-empty title was confirmed.
            SaveChatWindow window = new SaveChatWindow(this.saveChatId, this.saveChatDetailData.Title, this);
            window.ShowDialog();
            SetTitleText(window.GetEditTitle(), titlePresenter);
            
        }

        private void SaveFile_Click(object sender, RoutedEventArgs e)
        {
            SaveChatToFile toFile = new SaveChatToFile();
            // SaveAt is passed along with the text, so the file step receives the time the chat
            // was saved.
            toFile.SaveChatFile(saveChatDetailData.Content, saveChatDetailData.SaveAt);
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is deleted unless the user answers yes.
            if (GOMsgBox.Show(Properties.Resources.LAB_ALIM, Properties.Resources.ALERT_SAVECHAT_DELETE, MsgBoxButtonType.YESNO, this) == false)
                return;

            SaveChatSqliteTask task = new SaveChatSqliteTask();

            task.delegateTaskComplete += (obj) =>
            {
                SqliteResultTO resultTO = obj as SqliteResultTO;
                if (resultTO.code.Equals(GOExCode.SUCCESS))
                {
                    // Other windows are told the id is gone before this window closes, so they can
                    // update their own state.
                    SaveChatEventHandler.Instance().SaveChatDelete(saveChatId);
                    Close();
                }
                else
                {
                    Logger.writeError("SaveChatDetailWindow/Delete_Click fail " + "code=" + resultTO.code + ", message=" + resultTO.message);
                    GOMsgBox.Show(Properties.Resources.MSG_SAVECHAT_DELETE_FAIL, this);
                }
            };

            task.DeleteSaveChat(saveChatId);
        }
    }
}
