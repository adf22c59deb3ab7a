/*
 * Gives three text-matching mode names (exact, substring, prefix) as fixed strings.
 */
namespace Guardian.PCL.Models
{
    public class AppFilter
    {
        public static string Equals => "Equals";
        public static string Contains => "Contains";
        public static string StartsWith => "StartsWith";
    }
}
