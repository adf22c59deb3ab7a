using System;

namespace Guardian.PCL.Helpers
{
    public static class Extensions
    {
        // Brasília time (UTC-3, no daylight saving time since 2019)
        static readonly TimeSpan BrasiliaOffset = TimeSpan.FromHours(-3);

        public static DateTime ConvertDateToBrazilianDate(DateTime date)
        {
            return DateTime.SpecifyKind(date.ToUniversalTime().Add(BrasiliaOffset), DateTimeKind.Unspecified);
        }

        public static string ConvertToBrazilianDate(DateTime date)
        {
            return ConvertDateToBrazilianDate(date).ToString("dd/MM/yyyy HH:mm");
        }

        public static long ConvertMilesecondsToMinutes(this long milliseconds)
        {
            return milliseconds / 60000;
        }
    }
}
