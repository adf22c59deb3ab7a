/*
 * A child's time-limit rule: a time window, the weekdays it applies to, locked packages or all
 * apps, and a usage limit. TimeLimitDay provides the weekday strings stored in DaysOfWeek.
 */
using System;
using System.Collections.Generic;

namespace Guardian.PCL.Models
{
    public class TimeLimitModel
    {
        public TimeLimitModel()
        {
            // Only DaysOfWeek starts non-null; LockedPackages stays null until set.
            DaysOfWeek = new List<string>();
        }

        public string _id { get; set; }
        public string ChildId { get; set; }
        public string Title { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public DateTime InsertDate { get; set; }

        #region UsageLimit
        public List<string> DaysOfWeek { get; set; }

        public List<string> LockedPackages { get; set; }

        public bool IsAllLocked { get; set; }

        public long UsageLimit { get; set; }

        /// <summary>
        /// Nullable, so a missing value stays distinct from false.
        /// </summary>
        public bool? IsActive { get; set; }
        #endregion
    }

    /// <summary>
    /// The strings match the names of System.DayOfWeek, so DayOfWeek.ToString() gives the same
    /// values.
    /// </summary>
    public class TimeLimitDay
    {
        public static string Sunday { get { return "Sunday"; } }
        public static string Monday { get { return "Monday"; } }
        public static string Tuesday { get { return "Tuesday"; } }
        public static string Wednesday { get { return "Wednesday"; } }
        public static string Thursday { get { return "Thursday"; } }
        public static string Friday { get { return "Friday"; } }
        public static string Saturday { get { return "Saturday"; } }
    }
}
