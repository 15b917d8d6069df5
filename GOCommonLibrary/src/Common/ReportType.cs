namespace GroupOffice.Common
{
    // progress kinds a worker passes to WorkerBase.ReportStatus
    public class ReportType
    {
        /// <summary>
        /// Kinds are plain int constants; new ones need distinct values.
        /// </summary>
        public const int PROC_STATUS = 1;
    }
}
