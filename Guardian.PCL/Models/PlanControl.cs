/*
 * PlanControl pairs a type string with a date. PlanControlType supplies the fixed strings for that
 * type, each equal to its own property name.
 */
using System;

namespace Guardian.PCL.Models
{
    public class PlanControl
    {
        public PlanControl()
        {
        }

        public String Type { get; set; }
        public DateTime ControlDate { get; set; }
    }

    public class PlanControlType
    {
        /// <summary>
        /// Static getters rather than const, so these values cannot be used as switch case labels.
        /// </summary>
        public static string LockLimit { get { return "LockLimit"; } }
        public static string AppNotificationLimit { get { return "AppNotificationLimit"; } }
        public static string AppFreemiumExpiring { get { return "AppFreemiumExpiring"; } }
        public static string AppPreemiumCanceled { get { return "AppPreemiumCanceled"; } }
        public static string AppUpdNotification { get { return "AppUpdNotification"; } }
        public static string ChildLocNotification { get { return "ChildLocNotification"; } }
        public static string ShowChildBrowser { get { return "ShowChildBrowser"; } }
    }
}
