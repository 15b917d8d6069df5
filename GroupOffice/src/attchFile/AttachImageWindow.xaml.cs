/*
 * Lists a chat's attached files, lets the user select up to twenty for download, and opens an
 * image viewer on double-click. The constructor stores the chat identifiers, creates the
 * AttachImageMgt that owns the item list, and sets Tag to the key AttachImageWindowManager
 * searches for. The list is loaded only once the Loaded event fires. A click toggles IsSelected on
 * an AttachFileSpeech item, and the title then shows the selected count against the total. The
 * counting and selection helpers skip list entries of any other type. Save hands the selected
 * items to the manager's download queue, and the more button asks the manager for further items.
 */
using GroupOffice.AttachFile;
using GroupOffice.AttchFile.Model;
using GroupOffice.Chat.Model;
using GroupOffice.Common.BaseWindow;
using GroupOffice.Common.Control;
using GroupOffice.Config;
using GroupOffice.Define;
using GroupOffice.ImageViewer.Entity;
using GroupOffice.Properties;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GroupOffice.ImageViewer;

namespace GroupOffice.attchFile
{
    /// <summary>
    /// AttachImageWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AttachImageWindow : BaseWindow
    {
        /// <summary>
        /// Upper bound on selected items; new selections are refused once this many are selected,
        /// while deselecting is always allowed.
        /// </summary>
        private readonly static int DOWN_LOAD_MAX_COUNT = 20;
        private string chatRoomName;
        private string chatSeq;
        private string chatUserSeq = string.Empty;
        public string GetChatUserSeq()
        {
            return chatUserSeq;
        }

        public ChatWindowDataContext mDataCtx;
        public AttachImageMgt AttachImageManager;
        private ChatType chatType;


        

        /// <summary>
        /// Leaves the chat fields and AttachImageManager unset; only the ModalDialog parent is
        /// configured.
        /// </summary>
        public AttachImageWindow()
        {
            InitializeComponent();

            ModalDialog.SetParent(ModalDialogParent);

        }

        public AttachImageWindow(Window parent, ChatWindowDataContext dataCtx, string chatSeq, string chatRoomName, string chatUserSeq)
        {
            InitializeComponent();
            this.chatRoomName = chatRoomName;
            this.chatUserSeq = chatUserSeq;
            mParentWindow = parent;
            this.chatSeq = chatSeq;
            chatType = dataCtx.mChatType;
            AttachImageManager = new AttachImageMgt(this, chatUserSeq);
            mDataCtx = dataCtx;

            // The Tag must equal this key for GetAttachImageWindow to find the window and avoid
            // opening a duplicate.
            Tag = AttachImageWindowManager.GetAttachImageWindowUniqueName(mDataCtx.mChatType, chatSeq, chatUserSeq);
        }

      

        /// <summary>
        /// The base window is initialized and placed beside its parent before the attachment list
        /// is requested from the manager.
        /// </summary>
        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            initializeBaseWindow();

            ModalDialog.SetParent(this);

            SetParentWindowSidePosition();

            DisableMaximizeButton();
            AttachImageManager.InitializeAttachImageList(chatUserSeq, chatType);
        }

        protected override void SetOnTitleCenter(ContentPresenter presenter)
        {
            SetTitleText(chatRoomName, presenter, "#768ba2");
        }

        public void setSelectedTitleText()
        {
            // For example, three selected out of fifteen items in a room named "Team" gives
            // "Team(3/15)". The title presenter is located by name in the window template.
            string titleText = chatRoomName + "("+getSelectedItemCount()+"/"+getAllCountExceptMoreButton()+")";
            SetTitleText(titleText, this.Template.FindName("_TitleCenterContent", this) as ContentPresenter, "#768ba2");
        }



        /// <summary>
        /// The ListBox's selected index is used directly as an index into the manager's data list,
        /// so both must keep the same order.
        /// </summary>
        private void _attchImageList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var list = AttachImageManager._attachtImageListData;
            if (_attchImageList.SelectedIndex == -1)
                return;

            AttachFileSpeech item = (list[_attchImageList.SelectedIndex] as AttachFileSpeech);
            // An item that is already selected can always be toggled off. A new one is accepted
            // only while fewer than twenty are selected: with 19 selected, a 20th is accepted;
            // with 20 selected, the alert is shown instead.
            if (item.IsSelected || getSelectedItems().Count < DOWN_LOAD_MAX_COUNT)
            {
                item.IsSelected = !item.IsSelected;
                // The save button is enabled exactly when at least one item remains selected after
                // the toggle.
                var selectedItems = getSelectedItems();
                if (selectedItems.Count > 0)
                {
                    SaveImageButton.IsEnabled = true;
                } else
                {
                    SaveImageButton.IsEnabled = false;
                }
            } else
            {
                GOMsgBox.Show(GroupOffice.Properties.Resources.ALERT_LIMIT_DOWNLOAD_IMAGE_COUNT, this);
            }

            // The title is refreshed even when the limit alert was shown.
            setSelectedTitleText();
        }

        /// <summary>
        /// The viewer receives only AttachFileSpeech entries. The start index is therefore the
        /// ListBox index minus the count of all other entries in the whole list. For [A, X, B] with
        /// B clicked at index 2, one other entry gives viewer index 1, which is B.
        /// </summary>
        private void PhotosListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (_attchImageList.SelectedIndex == -1)
                return;



            ImageViewerWindowManager imageViewerMgt = new ImageViewerWindowManager();
            List<ImageViewerItem> imageList = new List<ImageViewerItem>();

            var list = AttachImageManager._attachtImageListData;
                int nonImageCount = 0;
            for (int i=0; i<list.Count; i++)
                {
                // This is an exact type comparison, so subclasses of AttachFileSpeech are counted
                // as non-image entries.
                if (typeof(AttachFileSpeech) == list[i].GetType())
                {
                    imageList.Add(convertAttachFileToImageViewerItem(list[i] as AttachFileSpeech));
                }
                else
                {
                    nonImageCount += 1;
                }
                    

                
            }

          

            // Passes this window's Tag and chatUserSeq along with the filtered list and the
            // adjusted start index.
            imageViewerMgt.ShowImageViewerWindow(this, imageList, _attchImageList.SelectedIndex-nonImageCount, mDataCtx.mChatType, Tag as string, GroupOffice.Properties.Resources.LAB_IMAGE_VIEWER, chatUserSeq);
            setSelectedTitleText();
        }

        /// <summary>
        /// Copies only the name, size, id and small-photo path; other fields of the upload entity
        /// are not carried over.
        /// </summary>
        private ImageViewerItem convertAttachFileToImageViewerItem(AttachFileSpeech attachImage)
        {
            AttachFileFileEntity uploadFile = attachImage.uploadFile;
            var imageData = new ImageViewerItem();
            imageData.attName = uploadFile.attName;

            imageData.attSize = uploadFile.attSize;
            imageData.attId = uploadFile.attId;
            imageData.photoSmallFullPath = uploadFile.photoSmallFullPath;

            return imageData;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {

        }

        private void SaveImageButton_Click(object sender, RoutedEventArgs e)
        {
            // Selections are not cleared here, so the same items stay selected after the download
            // is queued.
            AttachImageManager.DownloadFileEnQueue(getSelectedItems());
        }

        /// <summary>
        /// Counts entries whose exact type is AttachFileSpeech and ignores everything else, giving
        /// the total shown after the slash in the title.
        /// </summary>
        private int getAllCountExceptMoreButton()
        {
            var list = AttachImageManager._attachtImageListData;
            int count = 0;
            for (int i = 0; i < list.Count; i++)
            {
                if(typeof(AttachFileSpeech) == list[i].GetType())
                {
                    count++;
                }


            }

            return count;
        }



        /// <summary>
        /// Uses the same exact-type filter as getAllCountExceptMoreButton and counts only the
        /// selected items among them.
        /// </summary>
        private int getSelectedItemCount()
        {
            var list = AttachImageManager._attachtImageListData;
            int count = 0;
            for (int i = 0; i < list.Count; i++)
            {
                if(typeof(AttachFileSpeech) == list[i].GetType())
                {
                    AttachFileSpeech item = (list[i] as AttachFileSpeech);
                


                    if (item.IsSelected)
                    {
                        count ++;
                    }
                }

                
            }

            return count;
        }

        /// <summary>
        /// Returns a new list on each call, holding the selected AttachFileSpeech items in list
        /// order.
        /// </summary>
        private List<AttachFileSpeech> getSelectedItems()
        {
            var list = AttachImageManager._attachtImageListData;
            List<AttachFileSpeech> result = new List<AttachFileSpeech>();
            result.Clear();
            for (int i = 0; i < list.Count; i++)
            {
                if(typeof(AttachFileSpeech) == list[i].GetType())
                {
                    AttachFileSpeech item = (list[i] as AttachFileSpeech);
            

                    if (item.IsSelected)
                    {
                        result.Add(item);
                    }
                }

                
            }

            return result;
            
        }

   
        /// <summary>
        /// Uses the same user sequence and chat type as the initial load when asking for more
        /// items.
        /// </summary>
        private void AttachMore_Button_Click(object sender, RoutedEventArgs e)
        {
            AttachImageManager.MoreAttachImageList(chatUserSeq, chatType);
        }
    }
}
