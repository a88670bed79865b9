namespace BelleFen.DigitalDispalySignage.Models
{
    public class CurrentScheduleResult
    {
        public string? Status { get; set; }
        public Schedule? CurrentSchedule { get; set; }
        /// <summary>
        /// The device's time zone as the portal reports it.
        /// </summary>
        public string? Device { get; set; }
    }
}
