/*
 * Pairs an interval name with a used-time number. AppUsageType repeats the same three strings as
 * AppUsageInterval.
 */
namespace Guardian.PCL.Models
{
    public class AppUsageModel
    {
        public string Interval { get; set; }
        public long TimeUsed { get; set; }
    }

    /// <summary>
    /// These literals are equal to AppUsageInterval's, so a value set from either class matches a
    /// filter written with the other.
    /// </summary>
    public class AppUsageType
    {
        public static string Daily
        {
            get
            {
                return "Daily";
            }
        }

        public static string Weekly
        {
            get
            {
                return "Weekly";
            }
        }

        public static string Monthly
        {
            get
            {
                return "Monthly";
            }
        }
    }
}
