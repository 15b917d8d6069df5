/*
 * Transfer progress: a status, total and current sizes, and a message key.
 */
namespace GroupOffice.Common
{
    public class DownUploadStatusInfo
    {
        public DownUploadStatus status;
        public int totalSize { get; set; }
        public int currentSize { get; set; }
        public string messageKey { get; set; }
    }
}
