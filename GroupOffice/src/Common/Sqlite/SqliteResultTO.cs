namespace GroupOffice.Common.Sqlite
{
    /// <summary>
    /// Result of an SqliteTask (the 001 copy sits in 001's SqliteTask.cs, which GroupOffice does not compile).
    /// </summary>
    public class SqliteResultTO
    {
        public string code { get; set; }
        public string message { get; set; }
        public object obj { get; set; }
    }
}
