/*
 * Modal message box with four button layouts (OK, YESNO, RETRYDEL, OKCANCEL), chosen by
 * MsgBoxButtonType. The static Show overloads build a box, set its text and an exception name, and
 * return ShowDialog's result. On Loaded the matching button Grid resource is placed in
 * ButtonPresenter and its buttons are wired. For the OK layout, closing checks the exception name
 * and may send the main window to the login page or raise a forbidden logout. A static table keyed
 * by parent window remembers the last box built for that parent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using GroupOffice.Util;
using GroupOffice.Common.Control;
using GroupOffice.Common;
using GroupOffice.Main;
using System.Windows.Input;
using GroupOffice.Common.BaseWindow;
using GroupOffice.Login.Worker;
using GroupOffice.Properties;
using GroupOffice.NoteMail.TransObject;
using GroupOffice.Common.Sqlite;

namespace GroupOffice.Config
{
    /// <summary>
    /// GOMsgBox.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class GOMsgBox : Common.BaseWindow.BaseWindow
    {
        /// <summary>
        /// Maps a parent Window to the GOMsgBox most recently constructed for it. The Window
        /// constructor adds the entry and OnClosed removes the parent's key. Boxes built with a
        /// ParentWindowPosition or a null parent are never entered.
        /// </summary>
        private static Hashtable parentWindowQueue = new Hashtable();
        
        private string title;

        /// <summary>
        /// Values stored in RetryDelResult: Retry sets 2 and Delete sets 1. Any other close,
        /// including Escape, leaves 0.
        /// </summary>
        public static int RETRYDELRESULT_RETRY = 2;
        public static int RETRYDELRESULT_DEL = 1;
        public static int RETRYDELRESULT_NONE = 0;

        /// <summary>
        /// Exception name checked by OK_Click. The Show overloads set it, and "" means no follow-up
        /// action.
        /// </summary>
        private string expName = "";
        public int RetryDelResult = RETRYDELRESULT_NONE;

        private MsgBoxButtonType ButtonType; 

        /// <summary>
        /// Sets Owner before InitializeComponent. The box is registered for its parent only when
        /// parent is non-null, replacing any box already recorded for that window.
        /// </summary>
        public GOMsgBox(string title, MsgBoxButtonType type, Window parent) : base()
        {
            this.title = title;

            mParentWindow = parent;
            if (parent != null)
            {
                Owner = parent;
            }
            ButtonType = type;

            InitializeComponent();

            if (parent != null)
            {
                parentWindowQueue[parent] = this;
            }

            this.Icon = ImageUtil.IconToBitmapFram(Properties.Resources.icon32, 0);
        }
        /// <summary>
        /// Used by callers that have only a ParentWindowPosition, such as ShowWinform. No Owner is
        /// set and the box is not put in parentWindowQueue, so Show(msg, parent, expName) cannot
        /// close it.
        /// </summary>
        public GOMsgBox(string title, MsgBoxButtonType type, BaseWindow.ParentWindowPosition parent) : base()
        {
            this.title = title;
            this.mParentPostion = parent;
            ButtonType = type;
            InitializeComponent();
            this.Icon = ImageUtil.IconToBitmapFram(Properties.Resources.icon32, 0);
        }
        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {

            initializeBaseWindow();
            this.DisableMaximizeButton();


            // Each layout is a Grid resource whose buttons are found by name and wired here;
            // OKCANCEL reuses the Yes and No handlers. If ButtonType matches none of the four,
            // template stays null and no buttons are shown.
            Grid template = null;
            if (ButtonType == MsgBoxButtonType.OK)
            {
                template = (Grid)this.FindResource("OK");
                Button ok = (Button)LogicalTreeHelper.FindLogicalNode(template, "_OK");
                ok.Click += new RoutedEventHandler(OK_Click);
            }
            else if (ButtonType == MsgBoxButtonType.YESNO)
            {
                template = (Grid)this.FindResource("YESNO");
                Button yes = (Button)LogicalTreeHelper.FindLogicalNode(template, "Yes");
                Button no = (Button)LogicalTreeHelper.FindLogicalNode(template, "No");
                yes.Click += new RoutedEventHandler(Yes_Click);
                no.Click += new RoutedEventHandler(No_Click);
            }
            else if (ButtonType == MsgBoxButtonType.RETRYDEL)
            {
                template = (Grid)this.FindResource("RETRYDEL");
                Button retry = (Button)LogicalTreeHelper.FindLogicalNode(template, "Retry");
                Button del = (Button)LogicalTreeHelper.FindLogicalNode(template, "Delete");
                retry.Click += new RoutedEventHandler(Retry_Click);
                del.Click += new RoutedEventHandler(Delete_Click);
            }
            else if (ButtonType == MsgBoxButtonType.OKCANCEL)
            {
                template = (Grid)this.FindResource("OKCANCEL");
                Button ok = (Button)LogicalTreeHelper.FindLogicalNode(template, "Confirm");
                Button cancel = (Button)LogicalTreeHelper.FindLogicalNode(template, "Cancel");
                ok.Click += new RoutedEventHandler(Yes_Click);
                cancel.Click += new RoutedEventHandler(No_Click);
            }
            ButtonPresenter.Content = template;

            this.SetParentWindowCenterPosition();
        }

        /// <summary>
        /// Removes the parent's entry so the table does not keep closed boxes, or their parents,
        /// reachable.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (mParentWindow != null)
            {
                parentWindowQueue.Remove(mParentWindow);
            }
            base.OnClosed(e);
        }

        /// <summary>
        /// For an OK box, the exception name decides the follow-up. Unauthorized, invalid login and
        /// server upgrade move the main window to the login page, and forbidden raises the
        /// forbidden logout event. Any exception is logged, and the finally block closes the box in
        /// every case.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (expName != null)
                {
                    if (expName.Equals(GOExCode.EXP_NAME_UNAUTHORIZED)
                    || expName.Equals(GOExCode.EXP_NAME_INVALID_LOGIN)
                    || expName.Equals(GOExCode.EXP_NAME_SERVER_UPGRADE)
                    )
                    {
                        App app = Application.Current as App;
                        app.MainWindow.moveLoginPage();
                    }
                }

                if(expName != null )
                {
                    if (expName.Equals(GOExCode.EXP_NAME_FORBIDDEN))
                    {
                        TaskBarNotiEventHandler.Instance().ForbiddenLogoutEvent(null);
                    }

                }
            }
            catch(Exception exp)
            {
                Logger.writeError(new string[] { "GOMsgBox/OK_Click " + exp.Message });

            }
            finally
            {
                this.Close();
            }
        }
        private void Retry_Click(object sender, RoutedEventArgs e)
        {
            RetryDelResult = RETRYDELRESULT_RETRY;
            this.Close();
        }
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            RetryDelResult = RETRYDELRESULT_DEL;
            this.Close();
        }

        /// <summary>
        /// Setting DialogResult on a modal window closes it and makes ShowDialog return this value.
        /// YESNO and OKCANCEL boxes end through these two handlers or the keyboard handler below.
        /// </summary>
        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
        private void No_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        protected override void SetOnTitleLeft(ContentPresenter presenter)
        {
            this.SetTitleText(title, presenter);
            base.SetOnTitleLeft(presenter);
        }


        #region message


        public static Boolean? Show(string title, string msg, MsgBoxButtonType type, Window parent)
        {
            return Show(title, msg, type, parent, "");
        }
        /// <summary>
        /// The text and exception name are set after construction but before ShowDialog, so both
        /// are in place when Loaded runs and when OK is clicked.
        /// </summary>
        public static Boolean? Show(string title, string msg, MsgBoxButtonType type, Window parent, string expName)
        {
            GOMsgBox box = new GOMsgBox(title, type, parent);
            box._Msg.Text = msg;
            box.expName = expName;
            return box.ShowDialog();
        }
        public static Boolean? Show(string title, string msg, MsgBoxButtonType type, BaseWindow.ParentWindowPosition parent,string expName)
        {
            GOMsgBox box = new GOMsgBox(title, type, parent);
            box._Msg.Text = msg;
            box.expName = expName;
            return box.ShowDialog();
        }

        /// <summary>
        /// Returns the box without showing it. The caller must call ShowDialog and then read
        /// RetryDelResult to see whether Retry or Delete was chosen.
        /// </summary>
        public static GOMsgBox ShowRetry(string title, string msg, MsgBoxButtonType type, Window parent)
        {
            GOMsgBox box = new GOMsgBox(title, type, parent);
            box._Msg.Text = msg;
            box.expName = "";
            return box;
        }

        public static Boolean? Show(string msg, Window parent)
        {
            return Show(Properties.Resources.LAB_ALIM, msg, MsgBoxButtonType.OK,parent,"");
        }

        public static Boolean? ShowWinform(string msg,BaseWindow.ParentWindowPosition parent)
        {
            return Show(Properties.Resources.LAB_ALIM, msg, MsgBoxButtonType.OK, parent, "");
        }

        /// <summary>
        /// The only overload that first closes an existing box for the same parent, so repeated
        /// messages for one window do not stack. A null parent skips the lookup.
        /// </summary>
        public static Boolean? Show(string msg, Window parent,string expName)
        {
            if (parent != null && parentWindowQueue[parent] != null)
            {
                GOMsgBox box = (GOMsgBox)parentWindowQueue[parent];
                box.Close();
            }

            return Show(Properties.Resources.LAB_ALIM, msg, MsgBoxButtonType.OK, parent, expName);
        }




        /// <summary>
        /// Maps the server-upgrade code to EXP_NAME_SERVER_UPGRADE so that OK_Click sends the user
        /// to the login page. Any other code keeps the caller's name unchanged.
        /// </summary>
        private static string checkExpName(string code, string name)
        {
            string r;
            if (GOExCode.ERR_S_UPGRADE.Equals(code))
            {
                r = GOExCode.EXP_NAME_SERVER_UPGRADE;
            }
            else
            {
                r = name;
            }
            return r;

        }

        /// <summary>
        /// The text is "[code]message"; for example, code E1 with message Fail gives "[E1]Fail".
        /// The exception name comes from checkExpName.
        /// </summary>
        public static Boolean? Show(BaseTransObject msg, Window parent)
        {
            return Show("[" + msg.code + "]" + msg.message,parent, checkExpName(msg.code,msg.name));
        }

        public static Boolean? Show(CommandResultTO obj, Window parent)
        {
            return Show("[" + obj.code + "]" + obj.message,parent, checkExpName(obj.code, obj.name));
        }

        /// <summary>
        /// SQLite and GOException results pass an empty exception name, so closing these boxes
        /// never triggers login navigation or logout.
        /// </summary>
        public static Boolean? Show(SqliteResultTO obj, Window parent)
        {
            return Show("[" + obj.code + "]" + obj.message,parent,"");
        }

        public static Boolean? Show(GOException obj, Window parent)
        {
            return Show("[" + obj.GoCode + "]" + obj.GoMessage, parent, "");
        }

        /// <summary>
        /// Passes a null Window, so the box has no Owner and is not tracked in parentWindowQueue.
        /// </summary>
        public static Boolean? Show(string msg)
        {
            return Show(msg, (Window)null);
        }

        public static Boolean? Show(string title, string msg, MsgBoxButtonType type)
        {
            return Show(title, msg, type, (Window)null);
        }

        public static Boolean? Show(CommandResultTO obj)
        {
            return Show(obj, null);
        }

        public static Boolean? Show(SqliteResultTO obj)
        {
            return Show(obj, null);
        }
        #endregion

        /// <summary>
        /// Keys mirror the buttons. Escape acts as OK for OK boxes and as No or Cancel for YESNO
        /// and OKCANCEL, and it closes RETRYDEL with RetryDelResult left at 0. Return confirms OK,
        /// YESNO and OKCANCEL boxes and does nothing for RETRYDEL.
        /// </summary>
        private void BaseWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {

                if (ButtonType == MsgBoxButtonType.OK)
                {
                    OK_Click(this, null);
                }
                else if (ButtonType == MsgBoxButtonType.YESNO)
                {
                    this.DialogResult = false;
                }
                else if (ButtonType == MsgBoxButtonType.RETRYDEL)
                {
                    this.Close();
                }
                else if (ButtonType == MsgBoxButtonType.OKCANCEL)
                {
                    this.DialogResult = false;
                }
            }
            else if (e.Key == Key.Return)
            {
                // Marked handled for every button type, so the Return press does not go on to the
                // focused control.
                e.Handled = true;
                if (ButtonType == MsgBoxButtonType.OK)
                {
                    OK_Click(this, null);
                }
                else if (ButtonType == MsgBoxButtonType.YESNO)
                {
                    this.DialogResult = true;
                }
                else if (ButtonType == MsgBoxButtonType.OKCANCEL)
                {
                    this.DialogResult = true;
                }
            }
        }

       

       
    }
}
