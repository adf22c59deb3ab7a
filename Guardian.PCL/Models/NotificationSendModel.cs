/*
 * Describes a broadcast notification: title and text, delivery channels (push, app), plan-tier and
 * platform target flags, an optional day filter with a days string, and partner-only or test-only
 * limits.
 */
namespace Guardian.PCL.Models
{
    public class NotificationSendModel
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public bool Push { get; set; }
        public bool App { get; set; }
        public bool Premium { get; set; }
        public bool Freemium { get; set; }
        public bool Free { get; set; }
        public bool PremiumPlus { get; set; }
        public bool PremiumUnlimited { get; set; }
        public bool PremiumBrowser { get; set; }
        public bool Android { get; set; }
        public bool iOS { get; set; }
        public bool DayFilter { get; set; }
        /// <summary>
        /// Days is kept as one string. This model does not parse it.
        /// </summary>
        public string Days { get; set; }
        public bool OnlyPartner { get; set; }
        public bool OnlyTest { get; set; }
    }
}
