namespace Guardian.PCL.Enums
{
    public static class Platform
    {
        public const string Android = "Android";
        public const string Site = "Site";
    }
}
