namespace Guardian.PCL.Enums
{
    public static class Alert
    {
        public const string InstalledApps = "InstalledApps";
        public const string UninstalledApps = "UninstalledApps";
        public const string TimeUsed = "TimeUsed";
        public const string AdultContent = "AdultContent";
        public const string Battery = "Battery";
    }
}
