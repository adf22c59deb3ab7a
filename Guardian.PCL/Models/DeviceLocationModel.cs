/*
 * One stored location fix for a device, with a derived flag that marks fixes older than a day.
 */
using Newtonsoft.Json;
using System;

namespace Guardian.PCL.Models
{
    public class DeviceLocationModel
    {
        public string _id { get; set; }
        public string IMEI { get; set; }
        public string Plugin { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTime InsertDate { get; set; }

        [JsonIgnore]
        public bool ExpiredLocation
        {
            get
            {
                var date = DateTime.Now;

                // The current time is changed to UTC before subtracting, and InsertDate is used as
                // it is, so it is treated as UTC.
                date = date.ToUniversalTime();

                var span = date.Subtract(this.InsertDate);

                // Only more than 24 hours counts as expired. A fix from 25 hours ago gives true,
                // and one from exactly 24 hours ago gives false.
                return span.TotalHours > 24;
            }
        }
    }
}
