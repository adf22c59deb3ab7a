namespace Guardian.PCL.Models
{
    public class FotoOnboard
    {
        public string Title { get; set; }
        public string ImagemUrl { get; set; }
        public bool IsInvisible { get; set; }
    }
}
