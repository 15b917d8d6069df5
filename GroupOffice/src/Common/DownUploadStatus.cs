/*
 * Three progress stages of a download or upload: start, doing, finish.
 */
using GroupOffice.Common.Server;

namespace GroupOffice.Common
{
    public enum DownUploadStatus
    {
        Start,

        Doing,

        Finish
    }
}
