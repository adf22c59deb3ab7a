/*
 * Gives the fixed category names for an app (excluded, installed, uninstalled, favorite, security
 * information, uninstall lock, browser and blocked) as read-only static string properties. Each
 * getter returns the same literal on every call. Matching against these values is plain string
 * comparison, so it is case-sensitive.
 */
namespace Guardian.PCL.Models
{
    public class AppCategory
    {
        public static string Excluded
        {
            get
            {
                return "Excluded";
            }
        }

        public static string Installed
        {
            get
            {
                return "Installed";
            }
        }

        public static string Uninstalled
        {
            get
            {
                return "Uninstalled";
            }
        }

        public static string Favorite
        {
            get
            {
                return "Favorite";
            }
        }

        public static string SecurityInformation
        {
            get
            {
                return "SecurityInformation";
            }
        }

        public static string UninstallLock
        {
            get
            {
                return "UninstallLock";
            }
        }

        public static string Browser
        {
            get
            {
                return "Browser";
            }
        }

        /// <summary>
        /// The returned text is exactly the property name.
        /// </summary>
        public static string Blocked
        {
            get
            {
                return "Blocked";
            }
        }
    }
}
