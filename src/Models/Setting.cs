namespace BelleFen.DigitalDispalySignage.Models
{
    /// <summary>
    /// Opening hours of one day of the week, in the portal's time zone.
    /// </summary>
    public class Setting
    {
        public string? Day { get; set; }
        public bool? IsBusinessDay { get; set; }
        public TimeOnly? Open { get; set; }
        public TimeOnly? Close { get; set; }
    }
}
