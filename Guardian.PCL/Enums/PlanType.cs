namespace Guardian.PCL.Enums
{
    public static class PlanType
    {
        public const string Premium = "Premium";
        public const string PremiumUnlimited = "PremiumUnlimited";
        public const string PremiumUnlimitedBrowser = "PremiumUnlimitedBrowser";
    }
}
