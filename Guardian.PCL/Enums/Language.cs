/*
 * Two-letter ISO 639-1 codes for English, Portuguese and Spanish.
 */
namespace Guardian.PCL.Enums
{
    public static class Language
    {
        public const string English = "en";
        public const string Portuguese = "pt";
        public const string Spanish = "es";
    }
}
