/*
 * Records about app ratings: a stored rating with its reason, app version and platform, a
 * per-version prompt state with later or never flags and a Day, and per-feature prompt entries
 * grouped under a version.
 */
using System;
namespace Guardian.PCL.Models
{
    public class RatingModel
    {
        public string _id { get; set; }
        public string ParentId { get; set; }
        public string ParentEmail { get; set; }
        public int Rating { get; set; }
        public string Reason { get; set; }
        public string Platform { get; set; }
        public string AppVersion { get; set; }
        public DateTime InsertDate { get; set; }
    }

    public class RatingSession
    {
        public bool RateLater { get; set; }
        public bool RateNoMore { get; set; }
        public string AppVersion { get; set; }
        /// <summary>
        /// Day is a plain integer; nothing here says how it is compared.
        /// </summary>
        public int Day { get; set; }
    }

    public class RatingFeatureSession
    {
        public string AppVersion { get; set; }
        /// <summary>
        /// One entry per rated feature, each keeping its own not-now, rated and Day state.
        /// </summary>
        public System.Collections.Generic.List<Functions> Functions { get; set; }
    }

    public class Functions
    {
        public string Function { get; set; }
        public bool NotNow { get; set; }
        public bool Rated { get; set; }
        public int Day { get; set; }
    }

}
