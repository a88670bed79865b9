namespace BelleFen.DigitalDispalySignage.Models
{
    public class SlideShow
    {
        public int Id { get; set; }
        public DateTime? LastUpdatedDate { get; set; }
    }
}
