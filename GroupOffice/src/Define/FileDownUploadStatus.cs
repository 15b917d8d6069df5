namespace GroupOffice.Define
{
    /// <summary>
    /// The group comments do not affect numbering: it runs unbroken from Uploading 0 to Deleted 13,
    /// so inserting a member shifts every later value.
    /// </summary>
    public enum FileDownUploadStatus
    {
        // UPLOAD
        /** 업로드 진행 중 */
        Uploading,

        /** 업로드 완료 */
        UploadComplete,

        /** 업로드 실패 */
        UploadFail,

        /** 업로드 취소 */
        UploadCancel,

        /** 새로고침 후 */
        Uploaded,

        // 파일다운로드
        /** 파일 다운로드 완료 후 업로드 중 */
        UploadFileDowning,

        /** 파일 다운로드 실패 후 업로드 중 */
        UploadFileDownFail,

        /** 파일 다운로드 취소 후 업로드 중 */
        UploadFileDownCancel,

        // DOWNLOAD
        /** 다운로드 준비 중 */
        DownloadReady,

        /** 다운로드 진행 중 */
        Downloading,

        /** 다운로드 실패 */
        DownloadFail,

        /** 다운로드 취소 */
        DownloadCancel,

        /** 다운로드 완료 */
        DownloadComplete,

        // DELETE
        /** 전송 실패 : 유효기간 만료 */
        Deleted
    }

    /// <summary>
    /// Numbered by order, doc 0 to photo 9; doc is the default.
    /// </summary>
    public enum FileType
    {
        /** 문서파일 */
        doc,

        /** 한글파일 */
        hwp,

        /** PDF */
        pdf,

        /** 프레젠테이션파일 */
        ppt,

        /** 텍스트파일 */
        txt,

        /** 엑셀파일 */
        xls,

        /** 실행파일 */
        exe,

        /** 동영상파일 */
        movie,

        /** 음악파일 */
        music,

        /** 이미지파일 */
        photo
    }
}
