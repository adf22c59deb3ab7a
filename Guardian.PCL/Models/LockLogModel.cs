/*
 * Ties a locked package to a child, a parent email and a device IMEI.
 */
namespace Guardian.PCL.Models
{
    public class LockLogModel
    {
        public string _id { get; set; }
        public string ChildId { get; set; }
        public string ParentEmail { get; set; }
        public string IMEI { get; set; }
        public string Package { get; set; }

    }
}
