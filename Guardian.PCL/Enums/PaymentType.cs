namespace Guardian.PCL.Enums
{
    public static class PaymentType
    {
        public const string Partner = "Partner";
        public const string Carnet = "Carnet";
        public const string CieloAutoRecurrent = "CieloAutoRecurrent";
        public const string Apple = "Apple";
        public const string Google = "Google";
    }
}
