/*
 * A record of an app install or uninstall event for a child's device. Its JsonIgnore properties
 * give a formatted date and an action color on read, and the separator and translated text fields
 * are filled in by callers for grouped lists.
 */
using Guardian.PCL.Helpers;
using Newtonsoft.Json;
using System;

namespace Guardian.PCL.Models
{
    public class InstalledAppsModel
    {
        public string _id { get; set; }
        public string ChildId { get; set; }
        public string DeviceName { get; set; }
        public string AppName { get; set; }
        public string PackageName { get; set; }
        public string Action { get; set; }
        public DateTime InsertDate { get; set; }

        [JsonIgnore]
        public string FormatedDate
        {
            get
            {
                // Computed again on every read from InsertDate through ConvertToBrazilianDate.
                return Extensions.ConvertToBrazilianDate(this.InsertDate);
            }
        }

        [JsonIgnore]
        public string TextColor
        {
            get
            {
                // Green is used only when Action is exactly "Installed". Any other value,
                // including null, gets red.
                if (this.Action == "Installed")
                    return "#67B033";

                return "#ff0000";
            }
        }

        /// <summary>
        /// This field and the two below are set by list-building code. They are not serialized.
        /// </summary>
        [JsonIgnore]
        public bool ShowDaySeparator { get; set; }

        [JsonIgnore]
        public string DaySeparatorText { get; set; }

        [JsonIgnore]
        public string ActionTranslated { get; set; }
    }
}
