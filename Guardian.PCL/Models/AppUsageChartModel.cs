/*
 * A flat record for one chart entry. It carries the raw TimeUsed and a separately stored display
 * string, and nothing here keeps the two in step.
 */
namespace Guardian.PCL.Models
{
    public class AppUsageChartModel
    {
        public string Name { get; set; }
        public string PackageName { get; set; }
        public string Interval { get; set; }
        public long TimeUsed { get; set; }
        public string TimeUsedString { get; set; }
        public string IconSource { get; set; }
    }
}
