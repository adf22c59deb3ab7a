/*
 * Gives the usage interval names (daily, weekly, monthly) as fixed strings. AppModel filters its
 * usage list with Daily.
 */
namespace Guardian.PCL.Models
{
    public static class AppUsageInterval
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
