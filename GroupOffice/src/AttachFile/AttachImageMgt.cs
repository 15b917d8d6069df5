/*
 * Keeps the image attachment list of a chat in a CompositeCollection bound to the window's list
 * control, so every insert or removal shows up directly in the list. InitializeAttachImageList
 * fetches a first page of INIT_ATTACHIMAGE_COUNT items through an AttachFileWorker and appends it
 * at the tail. MoreAttachImageList then pages further, using a messageId taken from the head of
 * the collection as its cursor, and prepends the result before scrolling the view. Each result
 * arrives in the worker's CommandComplete handler, which updates the window's loading grid, list
 * and title text. DestroyMgt calls ClearCommandCompleteDelegate on the current worker and empties
 * the collection.
 */
using GroupOffice.attchFile;
using GroupOffice.AttchFile.Model;
using GroupOffice.AttchFile.TransObject;
using GroupOffice.AttchFile.Worker;
using GroupOffice.Common;
using GroupOffice.Common.Control;
using GroupOffice.Config;
using GroupOffice.Define;
using GroupOffice.Properties;
using GroupOffice.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace GroupOffice.AttachFile
{
    public class AttachImageMgt
    {
        /// <summary>
        /// Page size of the first fetch. It is sent to the worker as a string and is also passed to
        /// convertModelFromTOForImage.
        /// </summary>
        public const int INIT_ATTACHIMAGE_COUNT = 20;
        /// <summary>
        /// Page size of every later fetch made by MoreAttachImageList.
        /// </summary>
        public const int MORE_ATTACHIMAGE_COUNT = 20;

        private AttachImageWindow mAttachImageWindow;
        private AttachFileWorker mAttachFileWorker;
        private string mUserSeq;
        /// <summary>
        /// Holds the displayed items in display order. Readers check each element's type before
        /// casting, so only AttachFileSpeech entries are read for their messageId or selection
        /// state.
        /// </summary>
        public CompositeCollection _attachtImageListData = new CompositeCollection();

        public AttachImageMgt(AttachImageWindow aiw,string userSeq)
        {
            this.mUserSeq = userSeq;
            mAttachImageWindow = aiw;
            // Binding the control to this collection once means that later Add, Insert and
            // RemoveAt calls update the list without ItemsSource being reset.
            aiw._attchImageList.ItemsSource = _attachtImageListData;
        }

        public void DestroyMgt()
        {
            // A worker exists only after a fetch has been started; without one there is nothing to
            // clear.
            if (mAttachFileWorker != null)
            {
                mAttachFileWorker.ClearCommandCompleteDelegate();
            }
            _attachtImageListData.Clear();
        }
        
        public void InitializeAttachImageList(string userSeq, ChatType chatType)
        {
            // Without a chat sequence there is nothing to query, so no loading indicator is shown
            // and no worker is created.
            if (mAttachImageWindow.mDataCtx.ChatSeq == null || mAttachImageWindow.mDataCtx.ChatSeq.Equals(""))
            {
                return;
            }
            // Stays visible until the completion handler runs, which collapses it first, whatever
            // the outcome.
            mAttachImageWindow._LoadingGridImage.Visibility = Visibility.Visible;
            mAttachFileWorker = new AttachFileWorker();
            mAttachFileWorker.CommandComplete += delegate(CommandResultTO obj)
            {
                mAttachImageWindow._LoadingGridImage.Visibility = Visibility.Collapsed;
                CommandResultTO retTO = obj;
                // There are two levels of result code. The outer one is for the command; when it
                // succeeds, the payload may still be a GOException, or an AttachFilListTO that
                // carries its own code.
                if (retTO.code.Equals(GOExCode.SUCCESS))
                {
                    if (retTO.obj.GetType() == typeof(GOException))
                    {
                        GOMsgBox.Show(retTO.obj as GOException, mAttachImageWindow);
                    }
                    else
                    {
                        AttachFilListTO afLTO = retTO.obj as AttachFilListTO;
                        if (afLTO.code.Equals(GOExCode.SUCCESS))
                        {
                            AttachFileListModel afLModel = AttachFileListModel.convertModelFromTOForImage(afLTO, this.mAttachImageWindow.mDataCtx.mChatType, this.mAttachImageWindow.mDataCtx.ChatSeq, AttachImageMgt.INIT_ATTACHIMAGE_COUNT, mAttachImageWindow.GetChatUserSeq());
                            // A model with no items makes AddTailAttachImageList show the empty
                            // view instead of adding anything.
                            AddTailAttachImageList(afLModel);
                        }
                        else
                        {
                            GOMsgBox.Show(afLTO, mAttachImageWindow);
                        }
                    }
                }
                else
                {
                    GOMsgBox.Show(retTO, this.mAttachImageWindow);
                }
            };
            // The first request passes an empty cursor, whereas MoreAttachImageList passes the
            // messageId found by getLastMessageId.
            mAttachFileWorker.GetAttachImageListCommand(mAttachImageWindow.mDataCtx.ChatSeq, INIT_ATTACHIMAGE_COUNT.ToString(), string.Empty, userSeq, chatType);
        }

        public void MoreAttachImageList(string userSeq, ChatType chatType)
        {
            // The cursor is read from the items currently shown, before the new worker is set up.
            string lastSeq = getLastMessageId();
            if (mAttachFileWorker != null)
            {
                mAttachFileWorker.ClearCommandCompleteDelegate();
            }
            mAttachFileWorker = new AttachFileWorker();
            mAttachFileWorker.CommandComplete += delegate(CommandResultTO obj)
            {
                CommandResultTO retTO = obj;
                if (retTO.code.Equals(GOExCode.SUCCESS))
                {
                    // On this path the loading grid is collapsed only on success; a failed command
                    // leaves it as it was and shows a message box.
                    mAttachImageWindow._LoadingGridImage.Visibility = Visibility.Collapsed;
                    AttachFilListTO afLTO = retTO.obj as AttachFilListTO;
                    AddHeaderAttachImageList(afLTO);
                }
                else
                {
                    GOMsgBox.Show(retTO, this.mAttachImageWindow);
                }
            };
            mAttachFileWorker.GetAttachImageListCommand(mAttachImageWindow.mDataCtx.ChatSeq, MORE_ATTACHIMAGE_COUNT.ToString(), lastSeq, userSeq, chatType);
        }

        /// <summary>
        /// Walks from index 0 and stops at the first AttachFileSpeech with a non-empty messageId,
        /// so the cursor comes from the head of the list, where MoreAttachImageList prepends new
        /// pages. It returns an empty string when no such entry exists.
        /// </summary>
        private string getLastMessageId()
        {
            string lastSeq = "";
            for (int i = 0; i < _attachtImageListData.Count; i++)
            {
                if (_attachtImageListData[i].GetType() == typeof(AttachFileSpeech))
                {
                    lastSeq = ((AttachFileSpeech)_attachtImageListData[i]).messageId;
                }
                if (lastSeq != null && !lastSeq.Equals(""))
                {
                    break;
                }
            }
            return lastSeq;
        }

        private void AddHeaderAttachImageList(AttachFilListTO aflto)
        {
            // An empty page still removes the element at index 0, just as a non-empty page does
            // before inserting.
            if (aflto.data == null || aflto.data.Count == 0)
            {
                _attachtImageListData.RemoveAt(0);
                return;
            }
            AttachFileListModel aflm = AttachFileListModel.convertModelFromTOForImage(aflto, this.mAttachImageWindow.mDataCtx.mChatType, this.mAttachImageWindow.mDataCtx.ChatSeq, AttachImageMgt.MORE_ATTACHIMAGE_COUNT, mAttachImageWindow.GetChatUserSeq());
            _attachtImageListData.RemoveAt(0);
            // Inserting at index 0 in reverse order keeps the new items in the order of
            // aflm.items. For example, A, B, C go in as C, then B before it, then A, which gives
            // A, B, C followed by the existing entries.
            for (int i = aflm.items.Count - 1; i >= 0; i--)
            {
                _attachtImageListData.Insert(0, aflm.items[i]);
            }
            mAttachImageWindow._attchImageList.Items.Refresh();
            mAttachImageWindow.setSelectedTitleText();
            // The scroll position passed is the count of fetched records, not the count of
            // converted items.
            MoveScrollPostion(aflto.data.Count);
        }

        /// <summary>
        /// Scrolls the list proportionally: offset = ScrollableHeight × pos / Items.Count, so a
        /// scrollable height of 1000 with pos 20 of 40 items gives 500. It assumes the list's first
        /// visual child is a Border whose first child is the ScrollViewer. Any failure is logged
        /// together with the values reached so far.
        /// </summary>
        public void MoveScrollPostion(int pos)
        {
            Border b = null;
            ScrollViewer sv = null;
            double offset = 0;
            try
            {
                b = VisualTreeHelper.GetChild(mAttachImageWindow._attchImageList, 0) as Border;
                sv = VisualTreeHelper.GetChild(b, 0) as ScrollViewer;
                offset = (sv.ScrollableHeight) * ((double)pos / (double)mAttachImageWindow._attchImageList.Items.Count);
                sv.ScrollToVerticalOffset(offset);
            }
            catch (Exception ex)
            {
                Logger.writeError("AttachFileMgt/MoveScrollPostion Exception border=" + b + ", scrollViewer=" + sv + ", offset=" + offset + ", " + ex.Message);
            }
        }

        public void AddTailAttachImageList(AttachFileListModel aflm)
        {
            // A null or empty model shows the empty view and leaves both the collection and the
            // background untouched.
            if (aflm == null || aflm.items == null || aflm.items.Count <= 0)
            {
                mAttachImageWindow.EmptyView.Visibility = Visibility.Visible;
                return;
            }
            Logger.writeDebug("AttachImageMgt/AddTailAttachImageList item.count=" + aflm.items.Count);
            BrushConverter bc = new BrushConverter();
            // The frame background changes only once there are items to show.
            mAttachImageWindow.MainFrame.Background = bc.ConvertFrom("#1A1C22") as Brush;
            for (int i = 0; i < aflm.items.Count; i++)
            {
                _attachtImageListData.Add(aflm.items[i]);
                mAttachImageWindow.setSelectedTitleText();
            }
        }

        /// <summary>
        /// Asks the user for a target folder, then hands the whole selection to one worker for a
        /// multi-file download while a modal dialog is shown. Completion and cancel both hide the
        /// dialog, clear every selection and refresh the title text. If the folder dialog is
        /// dismissed, nothing is done.
        /// </summary>
        public void DownloadFileEnQueue(IList list)
        {
            AttachFileSpeech afs = (AttachFileSpeech)list[0];
            System.Windows.Forms.FolderBrowserDialog fbddlg = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult fRet = fbddlg.ShowDialog();
            if (fRet == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    AttachFileWorker attachFileDownloadWorker = new AttachFileWorker();
                    attachFileDownloadWorker.CommandComplete += delegate(CommandResultTO obj)
                    {
                        mAttachImageWindow.ModalDialog.HideHandlerDialog();
                        clearSelected();
                        mAttachImageWindow.setSelectedTitleText();
                    };
                    mAttachImageWindow.ModalDialog.ShowHandlerDialog(Resources.LAB_DOWNLOADING);
                    mAttachImageWindow.ModalDialog.Cancel += delegate()
                    {
                        attachFileDownloadWorker.CancelWorker();
                        mAttachImageWindow.ModalDialog.HideHandlerDialog();
                        clearSelected();
                        mAttachImageWindow.setSelectedTitleText();
                    };
                    // The selection is cast to List<AttachFileSpeech>, so callers must pass that
                    // concrete type; an InvalidCastException thrown here is caught and logged.
                    attachFileDownloadWorker.MultiDownLoadFile((List<AttachFileSpeech>)list, mUserSeq, fbddlg.SelectedPath.ToString());
                }
                catch (Exception e)
                {
                    Logger.writeError("AttachImageMgt/DownloadFileEnQueue Exception=" + e.Message);
                }
            }
        }

        /// <summary>
        /// Clears IsSelected on every AttachFileSpeech in the collection and skips entries of other
        /// types.
        /// </summary>
        private void clearSelected()
        {
            for (int i = 0; i < _attachtImageListData.Count; i++)
            {
                if (typeof(AttachFileSpeech) == _attachtImageListData[i].GetType())
                {
                    ((AttachFileSpeech)_attachtImageListData[i]).IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Returns the same collection instance the list is bound to, not a copy.
        /// </summary>
        public CompositeCollection getAttachImageData()
        {
            return _attachtImageListData;
        }
    }
}
