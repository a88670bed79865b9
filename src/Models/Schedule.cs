namespace BelleFen.DigitalDispalySignage.Models
{
    public class Schedule
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public bool? IsDefault { get; set; }
        public DateTime? LastUpdatedDate { get; set; }
        public List<SlideShow>? SlideShows { get; set; }
        public bool? IsSundayRepeat { get; set; }
        public bool? IsMondayRepeat { get; set; }
        public bool? IsTuesdayRepeat { get; set; }
        public bool? IsWednesdayRepeat { get; set; }
        public bool? IsThursdayRepeat { get; set; }
        public bool? IsFridayRepeat { get; set; }
        public bool? IsSaturdayRepeat { get; set; }
    }
}
