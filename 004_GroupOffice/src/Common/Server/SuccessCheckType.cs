namespace GroupOffice.Common.Server
{
    public enum SuccessCheckType
    {
        SUCCESS,

        FAIL,

        RETRY,

        // NoteMailWorker's name for a successful reply that it hands on
        STAY = SUCCESS
    }
}
