/*
 * Lock method names as string constants, each equal to its member name, so a value can be matched
 * against its name text.
 */
namespace Guardian.PCL.Enums
{
    public static class LockMethod
    {
        public const string FamilyTime = "FamilyTime";
        public const string TimeRoutine = "TimeRoutine";
        public const string ScreenTime = "ScreenTime";
        public const string BlockedApps = "BlockedApps";
        public const string NoBlock = "NoBlock";
        public const string AlvaRoBlock = "AlvaRoBlock";
    }
}
