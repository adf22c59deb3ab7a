/*
 * One feedback entry: email, rating, text, feature, app version and a nullable insert time.
 */
using System;

namespace Guardian.PCL.Models
{
    public class FeatureFeedbackModel
    {
        public string _id { get; set; }
        public string Email { get; set; }
        public int Rating { get; set; }
        public string Feedback { get; set; }
        public string Function { get; set; }
        public string AppVersion { get; set; }
        public DateTime? InsertDate { get; set; }
    }
}
