/*
 * Pairs a loaded book ID with a page number.
 */
namespace Guardian.PCL.Models.SOSParent
{
    public class BookReadsPage
    {
        public string BookLoadId { get; set; }
        public int NumberPage { get; set; }

    }
}
