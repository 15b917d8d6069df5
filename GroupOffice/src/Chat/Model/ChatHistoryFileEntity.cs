/*
 * Holds one attachment's identity and its transfer progress. Id, name, size and encrypt are plain
 * auto-properties. The file path, small photo path, uploaded size, total size and status setters
 * each pass their own property name to OnPropertyChanged from DataContextBase, so only those five
 * report a change after assignment.
 */
using GroupOffice.Common;
using GroupOffice.Define;

namespace GroupOffice.Chat.Model
{
    /// <summary>
    /// 대화 말풍선의 첨부파일 (업/다운로드 상태 표시)
    /// </summary>
    public class ChatHistoryFileEntity : DataContextBase
    {
        public string attId { get; set; }
        public string attName { get; set; }
        public string attSize { get; set; }
        public string attEncrypt { get; set; }

        private string attFilePathV;
        public string attFilePath
        {
            get { return attFilePathV; }
            set { attFilePathV = value; OnPropertyChanged("attFilePath"); }
        }

        private string photoSmallFullPathV;
        public string photoSmallFullPath
        {
            get { return photoSmallFullPathV; }
            set { photoSmallFullPathV = value; OnPropertyChanged("photoSmallFullPath"); }
        }

        /// <summary>
        /// uploadSize and totalSize are strings, and nothing here parses or compares them, so any
        /// progress arithmetic is done by whoever sets them.
        /// </summary>
        private string uploadSizeV;
        public string uploadSize
        {
            get { return uploadSizeV; }
            set { uploadSizeV = value; OnPropertyChanged("uploadSize"); }
        }

        private string totalSizeV;
        public string totalSize
        {
            get { return totalSizeV; }
            set { totalSizeV = value; OnPropertyChanged("totalSize"); }
        }

        private FileDownUploadStatus uploadStatusV;
        public FileDownUploadStatus uploadStatus
        {
            get { return uploadStatusV; }
            set { uploadStatusV = value; OnPropertyChanged("uploadStatus"); }
        }
    }
}
