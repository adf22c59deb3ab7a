/*
 * Links a parent and a child id to a type string and an insert time.
 */
using System;

namespace Guardian.PCL.Models
{
    public class ChatFilterModel
    {
        public string ParentId { get; set; }
        public string ChildId { get; set; }
        public string Type { get; set; }
        public DateTime InsertDate { get; set; }
    }
}
