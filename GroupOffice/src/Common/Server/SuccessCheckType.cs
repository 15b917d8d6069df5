namespace GroupOffice.Common.Server
{
    public enum SuccessCheckType
    {
        /// <summary>
        /// STAY below shares this value. The two compare equal, and a switch cannot use both as
        /// case labels.
        /// </summary>
        SUCCESS,

        FAIL,

        RETRY,

        // NoteMailWorker reads the success of SuccessCheckProcWithAuth under this name
        STAY = SUCCESS
    }
}
