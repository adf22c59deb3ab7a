
/*
 * Holds the sale counts for one report row by channel.
 */
namespace Guardian.PCL.Models
{
    public class LastSaleReportModel
    {
        public string Data { get; set; }
        public long Partner { get; set; }
        public long AndroidApp { get; set; }
        public long Apple { get; set; }
        public long Google { get; set; }
        public long Site { get; set; }
        public long Outros { get; set; }
        /// <summary>
        /// Computed on every read as the sum of all six channel counts.
        /// </summary>
        public long Total => this.Partner + this.AndroidApp + this.Apple + this.Google + this.Site + this.Outros;
    }
}
