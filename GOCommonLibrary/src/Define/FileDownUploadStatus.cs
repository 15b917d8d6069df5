/*
 * Transfer states with fixed numbers: upload ready, in progress, done, failed; download ready,
 * done.
 */
namespace GroupOffice.Define
{
    public enum FileDownUploadStatus
    {
        UploadReady = 0,
        Uploading = 1, 
        UploadComplete = 2, 
        UploadFail = 3, 
        DownloadReady = 4, 
        DownloadComplete = 5,
    }
}
