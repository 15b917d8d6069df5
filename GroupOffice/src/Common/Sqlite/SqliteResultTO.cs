namespace GroupOffice.Common.Sqlite
{
    /// <summary>
    /// Result of an SqliteTask (the GOCommonLibrary copy sits in GOCommonLibrary's SqliteTask.cs, which GroupOffice does not compile).
    /// </summary>
    public class SqliteResultTO
    {
        public string code { get; set; }
        public string message { get; set; }
        public object obj { get; set; }
    }
}
