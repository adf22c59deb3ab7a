/*
 * Holds one child's app-lock settings: flags, the locked package names, time limits, an interval
 * value and the active alerts.
 */
using System.Collections.Generic;

namespace Guardian.PCL.Models
{
    public class AppLockModel
    {
        /// <summary>
        /// The constructor creates both string lists, but TimeLimits stays null until someone
        /// assigns it.
        /// </summary>
        public AppLockModel()
        {
            LockedPackages = new List<string>();
            ActiveAlerts = new List<string>();
        }

        public bool IsSaved { get; set; }
        public bool IsAllLocked { get; set; }
        public bool IsUninstalling { get; set; }
        public List<string> LockedPackages { get; set; }
        public List<TimeLimitModel> TimeLimits { get; set; }
        public double LocInterval { get; set; }
        public List<string> ActiveAlerts { get; set; }
    }
}
