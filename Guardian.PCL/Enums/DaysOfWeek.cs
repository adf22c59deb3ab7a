/*
 * Seven day names from Sunday to Saturday as string constants, each value spelled exactly like its
 * member name.
 */
namespace Guardian.PCL.Enums
{
    public static class DaysOfWeek
    {
        public const string Sunday = "Sunday";
        public const string Monday = "Monday";
        public const string Tuesday = "Tuesday";
        public const string Wednesday = "Wednesday";
        public const string Thursday = "Thursday";
        public const string Friday = "Friday";
        public const string Saturday = "Saturday";
    }
}
