/*
 * A record of one cancellation answer: the parent id, the question, the chosen answer, free text
 * and the insert time.
 */
using System;

namespace Guardian.PCL.Models
{
    public class CancelLogModel
    {
        public string _id { get; set; }
        public string ParentId { get; set; }
        public string Question { get; set; }
        public string Answer { get; set; }
        public string OtherText { get; set; }
        public DateTime InsertDate { get; set; }
    }
}
