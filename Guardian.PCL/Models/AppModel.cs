/*
 * Describes one app on a device: its names, its category and filter strings, its lock flag, and a
 * list of usage totals per interval. DailyUsedInMinutes is worked out from that list each time it
 * is read and is left out of JSON.
 */
using Guardian.PCL.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Guardian.PCL.Models
{
    public class AppModel
    {
        public AppModel()
        {
            Usage = new List<AppUsageModel>();
        }

        public string Name { get; set; }
        public string PackageName { get; set; }
        public string Category { get; set; }
        public string Filter { get; set; }
        public bool IsLocked { get; set; }
        public List<AppUsageModel> Usage { get; set; }

        [JsonIgnore]
        public long DailyUsedInMinutes
        {
            get
            {
                try
                {
                    // Only entries whose Interval equals AppUsageInterval.Daily are summed, and
                    // the total goes through ConvertMilesecondsToMinutes. If Usage is null the
                    // whole chain gives null, and ?? turns that into 0.
                    return Usage?.Where(w => w.Interval == AppUsageInterval.Daily)?.Sum(x => x.TimeUsed).ConvertMilesecondsToMinutes() ?? 0;
                }
                catch (Exception)
                {
                    // An exception here is swallowed and turns into 0. Examples are a null element
                    // in Usage, or an overflow in Enumerable.Sum, which is checked for long.
                    return 0;
                }
            }
        }
    }
}
