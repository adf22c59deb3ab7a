namespace Guardian.PCL.Enums
{
    /// <summary>
    /// Report kinds as strings; each value equals its member name.
    /// </summary>
    public static class ReportEnum
    {
        public const string AppsReport = "AppsReport";
        public const string WeekReport = "WeekReport";
        public const string MonthReport = "MonthReport";
    }
}
