/*
 * Holds the notification tokens for two platforms, and the platform, app version, device detail,
 * phone number and language of a parent device.
 */
namespace Guardian.PCL.Models
{
    public class ParentFilterModel
    {
        public string _id { get; set; }
        public string NotificationToken { get; set; }
        public string NotificationTokeniOS { get; set; }
        public string Platform { get; set; }
        public string AppVersion { get; set; }
        public string DeviceDetail { get; set; }
        public string PhoneNumber { get; set; }
        public string Language { get; set; }
    }
}
