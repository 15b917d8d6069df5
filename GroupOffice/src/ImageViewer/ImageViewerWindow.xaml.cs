/*
 * A viewer window for a list of images: thumbnails run along a ListBox, and the selected image is
 * shown enlarged with zoom, fit, rotate and save. One constructor takes a chat's image list and
 * takes its Tag from ImageViewerWindowManager. The other takes a single image and switches to
 * profile mode, which hides the list and buttons, when its unique name contains the profile
 * window's name. BaseWindow_Loaded builds the display, transform, wheel and button-state helpers,
 * then shows the starting index. ChangeImage, the shared refresh routine, relies on those helpers,
 * so it must not run before Loaded. prevSelectIndex lets clicks and arrows skip reloading an image
 * that is already shown.
 */
using GroupOffice.Common;
using GroupOffice.Common.BaseWindow;
using GroupOffice.Common.Control;
using GroupOffice.Common.Server;
using GroupOffice.Config;
using GroupOffice.Define;
using GroupOffice.ImageViewer.Control;
using GroupOffice.ImageViewer.Entity;
using GroupOffice.Util;

using Microsoft.Win32;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;

namespace GroupOffice.ImageViewer
{
    /// <summary>
    /// View model whose DisplayImageSource setter raises a change notice. reLoadDisplayImage raises
    /// the same notice without a new value, so bound targets read the current item again.
    /// </summary>
    internal class ImageViewerDataContext : DataContextBase
    {
        private ImageViewerItem displayImageSource;

        public ImageViewerItem DisplayImageSource
        {
            set
            {
                this.displayImageSource = value;
                base.OnPropertyChanged("DisplayImageSource");
            }
            get
            {
                return this.displayImageSource;
            }
        }

        public void reLoadDisplayImage()
        {
            base.OnPropertyChanged("DisplayImageSource");
        }
    }

    public partial class ImageViewerWindow : BaseWindow, ImageMove.ScrollViewMouseWheel
    {
        /// <summary>
        /// transform applies zoom changes and reports the resulting mode. ControllStatusManager
        /// receives that mode and updates the reduce, fit and original-size buttons.
        /// </summary>
        ControllStatusManager ControllStatusManager; ImageTransform transform;
        ObservableCollection<ImageViewerItem> imageItems;

        /// <summary>
        /// Index to select on Loaded, since the ListBox selection is not applied in the
        /// constructors.
        /// </summary>
        private int selectIdx;

        private ImageDispaly imageDisplay;

        private string chatRoomName;
        private string chatUserSeq;

        private string chatWindowSeq;

        /// <summary>
        /// Index last shown by ChangeImage, compared against the ListBox selection so an unchanged
        /// selection is not reloaded.
        /// </summary>
        private int prevSelectIndex;

        /// <summary>
        /// True only for the single-image constructor when the unique name contains the profile
        /// window name.
        /// </summary>
        private bool isProfileImageViewer;

        #region[Image Window 관련 생성자 및 overrider]

        /// <summary>
        /// Items are copied into an owned ObservableCollection, so RefreshWindow can clear and
        /// refill it without touching the caller's list. The Tag is the manager's unique name,
        /// which is how GetImageViewerWindow finds this window again.
        /// </summary>
        public ImageViewerWindow(Window parent, List<ImageViewerItem> images, int selectedIdx, ChatType chatType, string chatWindowSeq, string chatRoomName, string chatUserSeq)
        {
            InitializeComponent();

            this.chatRoomName = chatRoomName;
            this.chatUserSeq = chatUserSeq;

            this.mParentWindow = parent;

            this.chatWindowSeq = chatWindowSeq;
            this.Tag = ImageViewerWindowManager.GetImageViewerWindowUniqueName(chatType, chatWindowSeq);
            this.isProfileImageViewer = false;

            this.imageItems = new ObservableCollection<ImageViewerItem>();
            foreach (ImageViewerItem item in images)
            {
                this.imageItems.Add(item);
            }

            ImageListBox.ItemsSource = imageItems;

            this.selectIdx = selectedIdx;
            this.prevSelectIndex = selectedIdx;
        }

        /// <summary>
        /// The chat room name, user seq and window seq are left null here. The title therefore gets
        /// a null room name, and display paths are built without a chat window seq.
        /// </summary>
        public ImageViewerWindow(
            Window parent, ImageViewerItem image, 
            string windowUniqueName)
        {
            InitializeComponent();

            mParentWindow = parent;
            this.Tag = windowUniqueName;
            this.isProfileImageViewer = windowUniqueName.Contains("GroupOffice.Member.IndividualProfileWindow");

            this.imageItems = new ObservableCollection<ImageViewerItem>();
            this.imageItems.Add(image);

            ImageListBox.ItemsSource = imageItems;

            this.selectIdx = 0;
            this.prevSelectIndex = 0;
        }

        /// <summary>
        /// The centre of the title bar shows the chat room name in the given colour.
        /// </summary>
        protected override void SetOnTitleCenter(ContentPresenter presenter)
        {
            SetTitleText(this.chatRoomName, presenter, "#768ba2");
        }

        #endregion

        #region [public 함수]

        /// <summary>
        /// Replaces the whole list in place and shows the item at idx. ChangeImage is called
        /// directly, and prevSelectIndex is updated, so a later thumbnail click on the same index
        /// does not reload it.
        /// </summary>
        public void RefreshWindow(List<ImageViewerItem> images, int idx)
        {

            imageItems.Clear();
            foreach (ImageViewerItem item in images)
            {
                imageItems.Add(item);
            }

            //Thumbnail Reload
            ImageListBox.SelectedIndex = idx;
            ChangeImage();
            this.prevSelectIndex = idx;

        }

        #endregion

        #region[EventHandler]

        /// <summary>
        /// The helpers are created before the first ChangeImage, because ChangeImage and
        /// changeTransFormChange dereference imageDisplay, transform and ControllStatusManager.
        /// </summary>
        private void BaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            initializeBaseWindow();
            SetParentWindowSidePosition();

            DisableMaximizeButton();

            this.imageDisplay = new ImageDispaly(this);
            this.transform = new ImageTransform(displayImage, this, scrollViewer, viewBox, myScaleTransform);

            ImageMove imageMove = new ImageMove(scrollViewer);
            imageMove.SetScrollViewMouseWheel(this);
            ControllStatusManager = new ControllStatusManager(reduceButton, fitImageButton, originImageButton);

            this.SizeChanged += new SizeChangedEventHandler(WindowSizeChaged);

            ImageListBox.SelectedIndex = this.selectIdx;
            ChangeImage();
        }

        #region[Window SizeChage 이벤트 및 Window Size 관련]

        /// <summary>
        /// The original-size button is enabled only when the image overflows the viewport. For
        /// example, an 800x600 image in a 1024x768 viewport disables it. In Uniform (fit) mode an
        /// overflowing image has its ViewBox resized to the viewport, so it stays fitted as the
        /// window resizes.
        /// </summary>
        private void WindowSizeChaged(object sender, SizeChangedEventArgs e)
        {
            //fit 에 문제 있어서 임시로 추가함
            if (displayImage.Source.Width <= scrollViewer.ActualWidth && displayImage.Source.Height <= scrollViewer.ActualHeight)
            {
                originImageButton.IsEnabled = false;
            }
            else
            {
                originImageButton.IsEnabled = true;
            }


            if (displayImage.Stretch != Stretch.Uniform) return;

            if (displayImage.Source.Width <= scrollViewer.ActualWidth && displayImage.Source.Height <= scrollViewer.ActualHeight)
            {
                return;
            }

            viewBox.Width = scrollViewer.ActualWidth;
            viewBox.Height = scrollViewer.ActualHeight;
        }

        #endregion

        #region[Button EventHandler]

        private void Button_origin_image_Click(object sender, RoutedEventArgs e)
        {
            changeTransFormChange(ImageChangeType.OriginImage);
        }

        private void Button_fit_image_Click(object sender, RoutedEventArgs e)
        {
            changeTransFormChange(ImageChangeType.FitImage);
        }

        private void Button_expand_Click(object sender, RoutedEventArgs e)
        {
            changeTransFormChange(ImageChangeType.Expand);
        }

        private void Button_reduce_Click(object sender, RoutedEventArgs e)
        {
            changeTransFormChange(ImageChangeType.Reduce);
        }

        private void Button_rotate_Click(object sender, RoutedEventArgs e)
        {
            // Each click adds 90 degrees with no wrap, so the angle grows 90, 180, 270, 360 and so
            // on. ChangeImage resets it to 0.
            myRotateTransform.Angle = myRotateTransform.Angle + 90;
        }

        #endregion

        #region[Image Scroll wheel]

        /// <summary>
        /// Wheel zooming obeys the same limits as the buttons: it is ignored when the matching
        /// expand or reduce button is disabled.
        /// </summary>
        void ImageMove.ScrollViewMouseWheel.MuseWheel(ImageChangeType type)
        {
            if ((type.Equals(ImageChangeType.Expand) && !expandButton.IsEnabled) || (type.Equals(ImageChangeType.Reduce) && !reduceButton.IsEnabled))
            {
                return;
            }

            changeTransFormChange(type);
        }

        #endregion

        #region[Thumbnail EventHandler]

        /// <summary>
        /// The ListBox has already changed its selection, so the image is reloaded only when the
        /// index differs from the one shown.
        /// </summary>
        private void ThumbnailItem_Click(object sender, MouseButtonEventArgs e)
        {
            if (this.prevSelectIndex != ImageListBox.SelectedIndex)
            {
                ChangeImage();
                this.prevSelectIndex = ImageListBox.SelectedIndex;
            }
        }

        private void ImageListLeftEvent(object sender, MouseButtonEventArgs e)
        {
            moveImagePoint(-1);
        }

        private void ImageListRightMoveEvent(object sender, MouseButtonEventArgs e)
        {
            moveImagePoint(1);
        }

        /// <summary>
        /// Moves that would leave the list are ignored. With five items, index 4 plus 1 gives 5,
        /// which is past the last index 4, and index 0 minus 1 gives -1.
        /// </summary>
        private void moveImagePoint(int movePoint)
        {
            if (ImageListBox.SelectedIndex + movePoint > ImageListBox.Items.Count - 1 || ImageListBox.SelectedIndex + movePoint < 0)
            {
                return;
            }

            ImageListBox.SelectedIndex = ImageListBox.SelectedIndex + movePoint;

            if (this.prevSelectIndex != ImageListBox.SelectedIndex)
            {
                ChangeImage();
                this.prevSelectIndex = ImageListBox.SelectedIndex;
            }            
        }

        /// <summary>
        /// Full refresh for the selected item: it clears the old image, asks ImageDispaly for the
        /// new source, resets rotation and applies fit. It then updates the counter and arrows.
        /// Save stays disabled until enableSave is called.
        /// </summary>
        public void ChangeImage()
        {
            initImage();
            saveButton.IsEnabled = false;

            if (isProfileImageViewer)
            {
                ImageListLayer.Visibility = Visibility.Hidden;
                ImageViewerButtonLayer.Visibility = Visibility.Hidden;
                // Profile mode looks the image up by attId alone, without chat user or window seq.
                displayImage.Source = this.imageDisplay.displayProfileImage(imageItems[ImageListBox.SelectedIndex].attId);
            }
            else
            {
                ImageListLayer.Visibility = Visibility.Visible;
                ImageViewerButtonLayer.Visibility = Visibility.Visible;
                displayImage.Source = this.imageDisplay.display(
                                        imageItems[ImageListBox.SelectedIndex], 
                                        this.chatUserSeq, 
                                        this.chatWindowSeq);
            }

            

            fileNameLabel.Content = imageItems[ImageListBox.SelectedIndex].attName;            

            myRotateTransform.Angle = 0;
            changeTransFormChange(ImageChangeType.FitImage);
            
            setImageCountIndicate();
            // The four checks together set both arrows. With one item, index 0 disables both. A
            // middle index enables both.
            if (ImageListBox.SelectedIndex == 0)
            {
                ImageListLeftMove.IsEnabled = false;
            }
            if (ImageListBox.SelectedIndex >= ImageListBox.Items.Count - 1)
            {
                ImageListRightMove.IsEnabled = false;
            }
            if (ImageListBox.SelectedIndex > 0)
            {
                ImageListLeftMove.IsEnabled = true;
            }
            if (ImageListBox.SelectedIndex < ImageListBox.Items.Count - 1)
            {
                ImageListRightMove.IsEnabled = true;
            }
        }

        /// <summary>
        /// Clears the source and forces a layout pass before a new image is assigned.
        /// </summary>
        public void initImage()
        {            
            displayImage.Source = null;
            this.UpdateLayout();
        }

        #endregion

        #region[Bind Converter Have to Run thumnailConverter To  Using 'Application.Current.Dispatcher.Invoke']
        /// <summary>
        /// Re-runs the full refresh for the current selection, for example once an image becomes
        /// available.
        /// </summary>
        public void ConvertDownloadComplete()
        {
            ChangeImage();
        }
        #endregion

        public void enableSave()
        {
            saveButton.IsEnabled = true;
        }

        #region [private function]

        /// <summary>
        /// The transform returns the mode it actually ended in, and the buttons are updated from
        /// that result rather than from the requested type.
        /// </summary>
        private void changeTransFormChange(ImageChangeType type)
        {
            ImageChangeType currentType = transform.chageStatus(type);
            ControllStatusManager.sendChanged(currentType);
        }

        #endregion

        protected override void EscCloseEvent(object sender, KeyEventArgs e)
        {
            Close();
        }

        #region [Save/Down image 관련]
        /// <summary>
        /// The dialog defaults to the attachment's name and extension. For example, "photo.jpg"
        /// gives the file name "photo" and the filter "*.jpg|*.jpg". The source copied is
        /// &lt;display image path&gt;\&lt;chatWindowSeq&gt;\&lt;attId&gt;, and an existing target
        /// is overwritten. Any failure is logged and shown as a system error message.
        /// </summary>
        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            ImageViewerItem ivItem = imageItems[ImageListBox.SelectedIndex];
            string originFileExtension = System.IO.Path.GetExtension(ivItem.attName);
            dlg.FileName = System.IO.Path.GetFileNameWithoutExtension(ivItem.attName);
            dlg.DefaultExt = originFileExtension;
            dlg.Filter = "*" + originFileExtension + "|*" + originFileExtension;

            bool? result = dlg.ShowDialog();

            if (result == true)
            {
                try
                {
                    StringBuilder originSrc = new StringBuilder();

                    originSrc.Append(FileUtil.GetApplicationImageViewerDiaplayImagePath())
                        .Append("\\")
                        .Append(this.chatWindowSeq)
                        .Append("\\")
                        .Append(ivItem.attId);

                    File.Copy(originSrc.ToString(), dlg.FileName, true);
                }
                catch (Exception ex)
                {
                    Logger.writeError("ImageViewerWindow/saveButton_Click Exception=" + ex.Message);
                    GOMsgBox.Show(Properties.Resources.MSG_ERR_SYSTEM, this);
                }
            }
        }
        #endregion

        #region[setImageCountIndicate]

        /// <summary>
        /// Shows a one-based position, so index 2 of 10 items shows "3/10".
        /// </summary>
        private void setImageCountIndicate()
        {
            imageCountIndicate.Content = (ImageListBox.SelectedIndex + 1) + "/" + ImageListBox.Items.Count;
        }

        #endregion
        #endregion
    }
}
