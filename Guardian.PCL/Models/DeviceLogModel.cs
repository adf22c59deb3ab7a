/*
 * An error log entry with the error text, code, type, key, app version, diagnostic data and time.
 * DeviceLogType supplies three fixed source names as strings: Child, Parent and Browser.
 */
using System;

namespace Guardian.PCL.Models
{
    public class DeviceLogModel
    {
        public string _id { get; set; }
        public string Error { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorType { get; set; }
        public string Key { get; set; }
        public string AppVersion { get; set; }
        public string Diagnostic { get; set; }
        public DateTime InsertDate { get; set; }
    }

    /// <summary>
    /// Each getter returns its own name as a literal, so a comparison against a stored log source
    /// is an exact, case-sensitive string match.
    /// </summary>
    public class DeviceLogType
    {
        public static string Child
        {
            get
            {
                return "Child";
            }
        }

        public static string Parent
        {
            get
            {
                return "Parent";
            }
        }

        public static string Browser
        {
            get
            {
                return "Browser";
            }
        }
    }
}
