/*
 * A logged session event linking a parent, an optional child and the platform.
 */
using System;

namespace Guardian.PCL.Models
{
    public class SessionLogModel
    {
        public string _id { get; set; }
        public string ParentId { get; set; }
        public string ChildId { get; set; }
        public string Event { get; set; }
        public string Platform { get; set; }
        public DateTime InsertDate { get; set; }
    }
}
