/*
 * A small dialog with two modes, picked by the constructor: Save stores a new chat entity, and
 * Edit renames an existing saved chat. Loaded fills the title box for the mode, and SetOnTitleLeft
 * picks the caption. Both the Confirm button and the Enter key go to SaveChat or UpdateTitle
 * according to winType. Each action runs a SQLite task and reacts in its completion callback. Edit
 * mode keeps the chosen title in editTitle, so the caller can read it through GetEditTitle after
 * the dialog closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GroupOffice.Common;
using GroupOffice.Common.BaseWindow;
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
    /// SaveChatWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SaveChatWindow : BaseWindow
    {
        /// <summary>
        /// Set only by the Save constructor; it stays null in Edit mode.
        /// </summary>
        private SaveChatEntity saveChatEntity;

        // WIndow 타입
        private WinType winType;

        private enum WinType { Save, Edit }

        // change title
        private string editId;
        /// <summary>
        /// Starts as the existing title and is replaced by UpdateTitle only when non-empty text is
        /// confirmed.
        /// </summary>
        private string editTitle;


        /// <summary>
        /// 저장하기 용
        /// </summary>
        public SaveChatWindow(SaveChatEntity entity, Window parent)
        {
            InitializeComponent();
            this.mParentWindow = parent;
            this.saveChatEntity = entity;
            this.winType = WinType.Save;
            // Copies Topmost from the parent, so the dialog is not hidden behind a topmost parent
            // window.
            this.Topmost = parent.Topmost;
        }
        
        /// <summary>
        /// Title 변경용
        /// </summary>
        /// <param name="title"> 기존 세이브챗 타이틀</param>
        public SaveChatWindow(string id, string title,  Window parent )
        {
            InitializeComponent();
            this.mParentWindow = parent;
            editId = id;
            editTitle = title;

            this.winType = WinType.Edit;
            this.Topmost = parent.Topmost;
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.initializeBaseWindow();
            this.DisableMaximizeButton();
            this.Icon = ImageUtil.IconToBitmapFram(Properties.Resources.icon32);
            this.SetParentWindowCenterPosition();

            if (this.winType == WinType.Save)
            {
                // In Save mode the entity's title is only a hint. The box stays empty, and
                // SaveChat keeps that title if nothing is typed.
                this._Title.HintText = saveChatEntity.Title;
            }
            else
            {
                // change title
                this._SaveHint.Visibility = Visibility.Hidden;
                // In Edit mode the box is pre-filled with the current title so it can be changed
                // directly.
                this._Title.Text = editTitle;
                this._Title.HintText = editTitle;
            }

        }

        protected override void SetOnTitleLeft(ContentPresenter presenter)
        {
            if (this.winType == WinType.Save)
            {
                this.Title = Properties.Resources.LAB_SAVECHAT_SAVE;
                SetTitleText(Properties.Resources.LAB_SAVECHAT_SAVE, presenter);
            }
            else
            {
                this.Title = Properties.Resources.LAB_SAVECHAT_EDIT_TITLE;
                SetTitleText(Properties.Resources.LAB_SAVECHAT_EDIT_TITLE, presenter);
            }
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            if (this.winType == WinType.Save)
            {
                this.SaveChat();    
            }
            else
            {
                this.UpdateTitle();
            }
        }

        public string GetEditTitle()
        {
            return editTitle;
        }

        private void UpdateTitle()
        {
            // Empty text closes the dialog without an update. editTitle keeps the original title,
            // so GetEditTitle returns it unchanged.
            if (_Title.Text == null || _Title.Text.Equals(""))
            {
                Close();
                return;
            }
            // Assigned before the task runs, so editTitle holds the new text even if the update
            // then fails.
            this.editTitle = _Title.Text;
            SaveChatSqliteTask task = new SaveChatSqliteTask();

            task.delegateTaskComplete += (obj) =>
            {
                SqliteResultTO resultTO = obj as SqliteResultTO;
                if (resultTO.code.Equals(GOExCode.SUCCESS))
                {
                    Logger.writeInfo("ChatHistoryMgt/UpdateTitle Success ");
                    SaveChatEventHandler.Instance().UpdateTitle(this.editId, this.editTitle);
                }
                else
                {
                    Logger.writeError("ChatHistoryMgt/UpdateTitle fail " + "code=" + resultTO.code + ", message=" + resultTO.message);
                    GOMsgBox.Show(Properties.Resources.ALERT_SAVECHAT_SAVE_FAIL, this);
                }
                // The dialog closes after success and after failure alike.
                Close();
            };

            Logger.writeDebug("SaveChatWindow/UpdateTitle editId=" + this.editId + ", editTitle=" + this.editTitle);
            task.UpdateTitle(editId, this.editTitle);
        }

        private void SaveChat()
        {

            // Typed text replaces the entity's title; empty input keeps the title it came with.
            if (_Title.Text != null && !_Title.Text.Equals(""))
            {
                this.saveChatEntity.Title = _Title.Text;
            }

            SaveChatSqliteTask task = new SaveChatSqliteTask();

            task.delegateTaskComplete += (obj) =>
            {
                SqliteResultTO resultTO = obj as SqliteResultTO;
                if (resultTO.code.Equals(GOExCode.SUCCESS))
                {
                    Logger.writeInfo("ChatHistoryMgt/SaveChatHistoryToSqlite insert Success ");
                    // On success the list window is opened through the manager and this dialog
                    // closes. On failure it stays open so the user can try again.
                    SaveChatWindowManager.GetInstance().ShowSaveChatListWindow(true, this);
                    Close();
                }
                else
                {
                    Logger.writeInfo("ChatHistoryMgt/SaveChatHistoryToSqlite insert fail " + "code=" + resultTO.code + ", message=" + resultTO.message);
                    GOMsgBox.Show(Properties.Resources.ALERT_SAVECHAT_SAVE_FAIL, this);
                }
            };

            Logger.writeDebug("SaveChatWindow/Confirm_Click saveChatEntity.Title=" + saveChatEntity.Title);
            task.InsertChat(this.saveChatEntity);
        }



        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void _Title_KeyDown(object sender, KeyEventArgs e)
        {
            // Return acts the same as the Confirm button for the current mode.
            if (e.Key == Key.Return)
            {
                if (this.winType == WinType.Save)
                {
                    this.SaveChat();
                }
                else
                {
                    this.UpdateTitle();
                }
            }

        }

        

    }
}
