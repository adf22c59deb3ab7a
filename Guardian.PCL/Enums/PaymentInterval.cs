namespace Guardian.PCL.Enums
{
    public static class PaymentInterval
    {
        public const string Annual = "Annual";
        public const string Monthly = "Monthly";
    }
}
