/*
 * Finds, creates and closes image viewer windows by their Tag string, with no registry of its own.
 * Chat viewers are named "IVW-" plus the chat type description plus the chat window seq. Lookups
 * scan Application.Current.Windows for a matching Tag. Each chat window therefore has at most one
 * viewer, which is refreshed and brought forward instead of duplicated.
 */
using GroupOffice.Define;
using GroupOffice.ImageViewer.Entity;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace GroupOffice.ImageViewer
{
    class ImageViewerWindowManager
    {
        #region [public fuction]

        /// <summary>
        /// For example, chat window seq "12" gives "IVW-" + description + "12". The constructor
        /// uses the same name as its Tag, so lookups must build it identically.
        /// </summary>
        public static string GetImageViewerWindowUniqueName(ChatType chatType, string chatWindowSeq)
        {
            return ("IVW-" + DefineString.GetDescription<ChatType>(chatType) + chatWindowSeq);
        }

        /// <summary>
        /// Returns true only when a new window was created. An existing viewer gets the new list
        /// and index, and is restored from minimized before activation.
        /// </summary>
        public bool ShowImageViewerWindow(Window parent, List<ImageViewerItem> images, int selectedIdx, 
            ChatType chatType, string chatWindowSeq, string chatRoomName, string chatUserSeq)
        {
            bool isNewImageViewer = false;
            ImageViewerWindow iv = GetImageViewerWindow(chatType, chatWindowSeq);

            if (iv == null)
            {
                isNewImageViewer = true;
                iv = new ImageViewerWindow(parent, images, selectedIdx, chatType, chatWindowSeq, chatRoomName, chatUserSeq);
                iv.Show();
                iv.Focus();
                iv.Activate();
            }
            else
            {
                iv.RefreshWindow(images, selectedIdx);
                iv.WindowState = WindowState.Normal;
                iv.Activate();
                iv.Focus();
            }

            return isNewImageViewer;
        }

        /// <summary>
        /// An existing window with this name is only brought forward; the image passed in is not
        /// applied to it.
        /// </summary>
        public void ShowImageViewerWindowByUniqueName(Window parent, ImageViewerItem image, string uniqueName)
        {
            ImageViewerWindow iv = GetImageViewerWindowByUniqueName(uniqueName);

            if (iv == null)
            {
                iv = new ImageViewerWindow(parent, image, uniqueName);
                iv.Show();
                iv.Focus();
                iv.Activate();
            }
            else
            {                
                iv.WindowState = WindowState.Normal;
                iv.Activate();
                iv.Focus();
            }

            
        }


        public static ImageViewerWindow GetImageViewerWindow(ChatType chatType, string chatWindowSeq)
        {
            ImageViewerWindow imageViewerWindow = null;
            foreach (Window window in Application.Current.Windows)
            {
                if (window.Tag != null && window.Tag.ToString().Equals(
                    GetImageViewerWindowUniqueName(chatType, chatWindowSeq)))
                {
                    // If the window with a matching Tag is not an ImageViewerWindow, the as-cast
                    // yields null and the loop still stops, so null is returned.
                    imageViewerWindow = window as ImageViewerWindow;
                    break;
                }
            }
            return imageViewerWindow;
        }

        public static ImageViewerWindow GetImageViewerWindowByUniqueName(string uniqueName)
        {
            ImageViewerWindow imageViewerWindow = null;
            foreach (Window window in Application.Current.Windows)
            {
                if (window.Tag != null && window.Tag.ToString().Equals(uniqueName))
                {
                    imageViewerWindow = window as ImageViewerWindow;
                    break;
                }
            }
            return imageViewerWindow;
        }

        /// <summary>
        /// Closes every window whose Tag contains "IVW-". Any exception stops the loop and is only
        /// logged.
        /// </summary>
        public static void AllCloseImageViewerWindow()
        {
            try
            {
                foreach (Window window in Application.Current.Windows)
                {
                    if (window.Tag != null && window.Tag.ToString().Contains("IVW-"))
                    {
                        window.Close();
                    }
                }
            }
            catch(Exception e)
            {
                GroupOffice.Util.Logger.writeError("AllCloseImageViewerWindow Exception " + e.Message);
            }
            
        }

        #endregion
    }
}
