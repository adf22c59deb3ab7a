/*
 * One parent's rating and comment for a book, with the parent's ID and email copied alongside the
 * book title.
 */
using System;

namespace Guardian.PCL.Models.SOSParent
{
    public class BookRatingSOSModel
    {
        public string _id { get; set; }
        public string BookId { get; set; }
        public string BookTitle { get; set; }
        public string ParentId { get; set; }
        public string ParentEmail { get; set; }
        public int Rating { get; set; }
        public string Comment { get; set; }
        public DateTime InsertDate { get; set; }
    }
}
