/*
 * Location states as strings spelled exactly like their member names, covering on, off, permission
 * not granted and feature not supported.
 */
namespace Guardian.PCL.Enums
{
    public static class LocationStatus
    {
        public const string On = "On";
        public const string Off = "Off";
        public const string PermissionNotGranted = "PermissionNotGranted";
        public const string FeatureNotSupported = "FeatureNotSupported";
    }
}
