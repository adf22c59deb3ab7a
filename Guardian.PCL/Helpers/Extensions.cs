using System;
using System.Security.Cryptography;
using System.Text;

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

        public static string ConvertToBrazilianDate(this DateTime date)
        {
            return ConvertDateToBrazilianDate(date).ToString("dd/MM/yyyy HH:mm");
        }

        public static long ConvertMilesecondsToMinutes(this long milliseconds)
        {
            return milliseconds / 60000;
        }

        public static long ConvertMilesecondsToHour(this long milliseconds)
        {
            return milliseconds / 3600000;
        }

        // "2h 5min", "45min", or "30s" under a minute
        public static string ConvertMilesecondsToHumanView(this long milliseconds)
        {
            var time = TimeSpan.FromMilliseconds(milliseconds);
            var hours = (long)time.TotalHours;
            if (hours > 0)
                return $"{hours}h {time.Minutes}min";
            return time.Minutes > 0 ? $"{time.Minutes}min" : $"{time.Seconds}s";
        }

        public static double ConvertMilesecondToMinute(this double milliseconds)
        {
            return milliseconds / 60000;
        }

        public static int ConvertMinuteToMilesecond(this int minutes)
        {
            return minutes * 60000;
        }

        static readonly string[] Months = { "Janeiro", "Fevereiro", "Março", "Abril", "Maio", "Junho", "Julho", "Agosto", "Setembro", "Outubro", "Novembro", "Dezembro" };

        // "1".."12" -> the month's name; anything else as it is
        public static string ConvertToMonthFromString(this string month)
        {
            return int.TryParse(month, out var number) && number >= 1 && number <= 12 ? Months[number - 1] : month;
        }

        // The app's own key for the personal data (names, gender, device details) that it sends to the API
        static readonly byte[] DataKey = SHA256.HashData(Encoding.UTF8.GetBytes("Guardian.PCL.Helpers.Extensions"));

        public static string EncryptString(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            using var aes = Aes.Create();
            aes.Key = DataKey;
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
            return Convert.ToBase64String(aes.IV) + ":" + Convert.ToBase64String(cipher);
        }

        // Text that isn't in the encrypted form (sent by a child's phone, or from before the encryption) is shown as it is
        public static string DecryptString(this string text)
        {
            var parts = text?.Split(':');
            if (parts == null || parts.Length != 2)
                return text;

            try
            {
                using var aes = Aes.Create();
                aes.Key = DataKey;
                return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(parts[1]), Convert.FromBase64String(parts[0])));
            }
            catch (FormatException)
            {
                return text;
            }
            catch (CryptographicException)
            {
                return text;
            }
        }
    }
}
