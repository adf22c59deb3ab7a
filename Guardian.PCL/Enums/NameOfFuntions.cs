/*
 * Feature names as string constants, each equal to its member name; TimeRoutine and ScreenTime
 * have the same text as the LockMethod constants of the same names.
 */
namespace Guardian.PCL.Enums
{
    public static class NameOfFuntions
    {
        public const string Location = "Location";
        public const string TimeRoutine = "TimeRoutine";
        public const string ScreenTime = "ScreenTime";
        public const string AppLock = "AppLock";
        public const string UsageReport = "UsageReport";
        public const string Browser = "Browser";
        public const string SOSParents = "SOSParents";
        public const string AppHistory = "AppHistory";
    }
}
