/*
 * A stored chart document for a device, holding week-day and month usage lists and the insert and
 * update dates.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Guardian.PCL.Models
{
    public class AppUsageDetailChartModel
    {
        public string _id { get; set; }
        public string DeviceId { get; set; }
        public List<WeekChart> WeekCharts { get; set; }
        public List<MonthChart> MonthCharts { get; set; }
        public DateTime InsertDate { get; set; }
        public DateTime UpdateDate { get; set; }
    }

    public class WeekChart
    {
        public string WeekDay { get; set; }
        /// <summary>
        /// The value is nullable, so the stored document may leave out a day's usage.
        /// </summary>
        public long? TimeUsed { get; set; }

        /// <summary>
        /// Callers fill this in. It is never read from or written to JSON.
        /// </summary>
        [JsonIgnore]
        public double TotalTimeUsed { get; set; }
    }

    public class MonthChart
    {
        public string Month { get; set; }
        public long? TimeUsed { get; set; }

        /// <summary>
        /// This average and the total below are computed by callers and are not serialized.
        /// </summary>
        [JsonIgnore]
        public double AverageTimeUsedByDay { get; set; }

        [JsonIgnore]
        public double TotalTimeUsed { get; set; }
    }
}
