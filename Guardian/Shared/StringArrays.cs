using System;
using System.Linq;

namespace Guardian.Shared
{
    // Items of the birth-date pickers ("dd", "MM", "yyyy" as the pages select them from a dd/MM/yyyy date)
    public static class StringArrays
    {
        const int FirstYear = 1910;
        const int ChildYears = 25;

        public static string[] StringDays() => Numbers(1, 31);

        public static string[] StringMonths() => Numbers(1, 12);

        // A parent's birth year: 1910 up to this year; newest first when descending
        public static string[] StringYears(bool descending = false) => Years(FirstYear, descending);

        // A child's birth year: the last 25 years up to this year; newest first when descending
        public static string[] StringYearsChild(bool descending = false) => Years(DateTime.Now.Year - ChildYears, descending);

        static string[] Numbers(int from, int to) => Enumerable.Range(from, to - from + 1).Select(n => n.ToString("00")).ToArray();

        static string[] Years(int from, bool descending)
        {
            var years = Enumerable.Range(from, DateTime.Now.Year - from + 1).Select(y => y.ToString("0000"));
            return (descending ? years.Reverse() : years).ToArray();
        }
    }
}
