namespace GroupOffice.Common.Server
{
    public enum SuccessCheckType
    {
        SUCCESS,

        FAIL,

        RETRY
    }
}
