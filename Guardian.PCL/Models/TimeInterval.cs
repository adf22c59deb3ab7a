/*
 * Common durations in milliseconds stored as doubles; for example, FiveMinutes is 5 × 60 × 1000 =
 * 300000 and OneHour is 60 × 60000 = 3600000.
 */
namespace Guardian.PCL.Models
{
    public static class TimeInterval
    {
        public const double OneSecond = 1000;

        public const double FiveSeconds = 5000;

        public const double TenSeconds = 10000;

        public const double OneMinute = 60000;
        
        public const double TwoMinutes = 120000;

        public const double FiveMinutes = 300000;

        public const double TenMinutes = 600000;

        public const double OneHour = 3600000;
    }
}
