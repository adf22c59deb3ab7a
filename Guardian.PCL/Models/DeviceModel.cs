/*
 * A device record: its identity, notification token, platform, apps, last location, battery status
 * and flags. The stored TotalDailyUsedInMinutes is the figure ChildModel adds up after fetching
 * devices again. AddedByParent is worked out from Model and is not serialized.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Guardian.PCL.Models
{
    public class DeviceModel
    {
        public string _id { get; set; }

        public string Model { get; set; }

        public string IMEI { get; set; }

        public string NotificationToken { get; set; }

        public string AppVersion { get; set; }

        public string DeviceDetail { get; set; }

        public string Platform { get; set; }

        public DateTime InsertDate { get; set; }

        public List<AppModel> Apps { get; set; }

        public DeviceLocationModel LastLocation { get; set; }

        public BatteryStatus BatteryStatus { get; set; }

        public bool IsBrowserApp { get; set; }

        public bool IsChildApp { get; set; }

        public string LocationStatus { get; set; }

        /// <summary>
        /// Defaults to false when JSON data leaves it out.
        /// </summary>
        public bool IsAdminDeactivated { get; set; } = false;

        public long TotalDailyUsedInMinutes { get; set; }

        [JsonIgnore]
        public bool AddedByParent { get { return !string.IsNullOrWhiteSpace(Model); } }
    }

    /// <summary>
    /// Battery level and state are kept as strings, just as received.
    /// </summary>
    public class BatteryStatus
    {
        public string BatteryLevel { get; set; }
        public string BatteryState { get; set; }
    }
}
