namespace Guardian.PCL.Enums
{
    public static class Origin
    {
        public const string AlvaRo = "AlvaRo";
    }
}
