namespace Guardian.PCL.Enums
{
    public static class PlanStatus
    {
        public const string Active = "Active";
        public const string Canceled = "Canceled";
        public const string Waiting = "Waiting";
        public const string Freemium = "Freemium";
    }
}
