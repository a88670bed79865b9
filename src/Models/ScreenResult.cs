namespace BelleFen.DigitalDispalySignage.Models
{
    public class ScreenResult
    {
        public string? Status { get; set; }
        public List<Screen>? Screens { get; set; }
    }
}
