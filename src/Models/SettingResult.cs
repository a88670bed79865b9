namespace BelleFen.DigitalDispalySignage.Models
{
    public class SettingResult
    {
        public string? Status { get; set; }
        public string? TimeZone { get; set; }
        public List<Setting>? Settings { get; set; }
    }
}
