using System;
using System.Globalization;
using System.Linq;

namespace Guardian.Helpers
{
    public static class NameExtensions
    {
        static readonly string[] Particles = { "da", "das", "de", "do", "dos", "e" };

        // "  maria DA silva " -> "Maria da Silva": single spaces, each name capitalised, the particles in lower case
        public static string FormatFullName(this string name)
        {
            var culture = new CultureInfo("pt-BR");
            var words = name.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(w => w.ToLower(culture))
                .Select((w, i) => i > 0 && Particles.Contains(w) ? w : culture.TextInfo.ToTitleCase(w));
            return string.Join(" ", words);
        }
    }
}
