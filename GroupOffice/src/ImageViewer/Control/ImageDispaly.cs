/*
 * Supplies BitmapImages to an image viewer from a local cache, downloading chat attachments that
 * are not yet there. display looks for the file under the viewer path, in a folder per chat window
 * and named by attachment id. If the file is there, display loads it and enables saving; otherwise
 * it starts a download and returns a placeholder picture. When a download succeeds, the window
 * enables saving and, if the file now checks out as an image, its ConvertDownloadComplete is
 * called. displayProfileImage reads thumbnails the same way but never downloads.
 */
using System.Windows.Media.Imaging;
using GroupOffice.Chat.TransObject;
using GroupOffice.Common;
using GroupOffice.Common.Server;
using GroupOffice.ImageViewer.Entity;
using GroupOffice.Properties;
using GroupOffice.Util;
using System;
using System.Collections;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace GroupOffice.ImageViewer.Control
{
    class ImageDispaly
    {
        ImageViewerWindow imageViewerWindow;
        /// <summary>
        /// Keys are attachment ids whose download is in progress. Entries are added in
        /// DownloadImage and removed when the server callback runs, whatever the result, so
        /// repeated display calls start at most one download per id.
        /// </summary>
        Hashtable downloadOngoingList = new Hashtable();

        public ImageDispaly(ImageViewerWindow imageViewerWindow)
        {
            this.imageViewerWindow = imageViewerWindow;
        }

        public BitmapImage display(ImageViewerItem imageViewItem, string userSeq, string chatWindowSeq)
        {
            // The cache path is <viewer path>\<chatWindowSeq>\<attId>.
            string downPath = FileUtil.GetApplicationImageViewerDiaplayImagePath() + @"\" + chatWindowSeq;
            string downPathDrive = downPath + @"\" + imageViewItem.attId;

            if (FileUtil.isValidationImageFile(downPathDrive))
            {
                imageViewerWindow.enableSave();
                BitmapImage image = new BitmapImage();
                try
                {
                    using (FileStream stream = new FileStream(downPathDrive, FileMode.Open, FileAccess.Read))
                    {
                        image.BeginInit();
                        image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                        // OnLoad reads the whole stream during EndInit, so the image stays usable
                        // after the using block disposes the stream.
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.StreamSource = stream;
                        image.EndInit();
                        stream.Close();
                    }
                }
                catch (ArgumentException e)
                {
                    Logger.writeError("ImageDisplay/display Exception "+e.Message);
                }
                return image;
            }
            else
            {
                // Creates the chat-window folder before the download writes into it.
                FileUtil.CreatePath(downPath);
                if (!downloadOngoingList.Contains(imageViewItem.attId))
                {
                    DownloadImage(imageViewItem.attId,downPathDrive,userSeq);
                }
                // The placeholder is returned whether a download was just started or is already
                // running.
                return ImageUtil.ResourceToBitmapImage(Resources.file_photo);
            }
        }
        /// <summary>
        /// Loads a thumbnail named by profileSeq with the same steps as display; a missing or
        /// invalid file gives the placeholder and no download.
        /// </summary>
        public BitmapImage displayProfileImage(string profileSeq)
        {
            string profilePath = FileUtil.GetApplicationThumnailPath()+@"\"+profileSeq;
            if (FileUtil.isValidationImageFile(profilePath))
            {
                BitmapImage image = new BitmapImage();
                try
                {
                    using (FileStream stream = new FileStream(profilePath, FileMode.Open, FileAccess.Read))
                    {
                        image.BeginInit();
                        image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.StreamSource = stream;
                        image.EndInit();
                        stream.Close();
                    }
                }
                catch (ArgumentException e)
                {
                    Logger.writeError("ImageDisplay/display Exception " + e.Message);
                }
                return image;
            }
            return ImageUtil.ResourceToBitmapImage(Resources.file_photo);
        }


        private void DownloadImage(string attId,string downPath, string userSeq)
        {
            // Recorded before the request; Hashtable.Add throws on a duplicate key, which the
            // Contains check in display keeps from happening.
            downloadOngoingList.Add(attId, attId);
            ServerData serverData = new ServerData();
            // Progress is only written to the console.
            serverData.delegateServerDataStatus += delegate (object status)
            {
                System.Console.WriteLine("DisplayImageConvert/DownloadImage currentSize =" + ((DownUploadStatusInfo)status).currentSize + ", totalSize=" + ((DownUploadStatusInfo)status).totalSize);
            };

            serverData.delegateServerData += delegate (object obj)
            {
                // Removed first, so a later display call can start a new attempt after a failure.
                downloadOngoingList.Remove(attId);
                // Any result that is not a DownloadFileTO is cast to GOException and logged; a
                // DownloadFileTO with a non-success code does nothing beyond the removal.
                if (obj.GetType() == typeof(DownloadFileTO))
                {
                    DownloadFileTO downloadFileTO = obj as DownloadFileTO;
                    if (downloadFileTO.code.Equals(GOExCode.SUCCESS))
                    {
                        imageViewerWindow.enableSave();
                        if (FileUtil.isValidationImageFile(downPath))
                        {
                            imageViewerWindow.ConvertDownloadComplete();
                        }
                        System.Console.WriteLine("DisplayImageConvert/DownloadImage downloadcomplete");
                    }
                }
                else
                {
                    GOException goException = obj as GOException;
                    Logger.writeError("DownloadImage GOException "+goException);
                }
            };

            // The URL is the server context, the chat files path, "/", the attachment id, then a
            // userSeq query parameter.
            string requestUri = UrlManager.GetServerContext() + UrlManager.URL_CHAT_FILES + "/" + attId + "?userSeq=" + userSeq;
            serverData.DownloadFile<DownloadFileTO>(requestUri, downPath, new DownloadFileTO());


        }
    }
}
