namespace BelleFen.DigitalDispalySignage.Models
{
    public class ScheduleResult
    {
        public string? Status { get; set; }
        public List<Schedule>? Schedules { get; set; }
    }
}
