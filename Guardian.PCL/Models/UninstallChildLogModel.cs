/*
 * Records why a child's app was removed, tied to the parent and the child.
 */
namespace Guardian.PCL.Models
{
    public class UninstallChildLogModel
    {
        public string _id { get; set; }
        public string ParentId { get; set; }
        public string ChildId { get; set; }
        public string Reason { get; set; }
    }
}
