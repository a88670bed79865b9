namespace BelleFen.DigitalDispalySignage.Models
{
    /// <summary>
    /// A screen of a slideshow as the portal sends it, and as the player stores it in its screens
    /// files (Image, Youtube, Sprout or one page of SalesAndListings).
    /// </summary>
    public class Screen
    {
        public int SlideShowId { get; set; }
        public int? Type { get; set; }
        public string? TypeName { get; set; }
        public int? ScreenTimeoutSeconds { get; set; }
        public string? ContentKey { get; set; }
        public string? ContentUrl { get; set; }
        public string? ContentFilename { get; set; }
        public DisplayViewType DisplayViewType { get; set; }
        public int? VideoType { get; set; }
        public string? ContentId { get; set; }
        public string? SproutVideoId { get; set; }
        public int? PageRowCount { get; set; }
        public int? PageTimeoutSeconds { get; set; }
        public int? TotalPages { get; set; }
        public int? CurrentPage { get; set; }
        public int? ListingsGoal { get; set; }
        public int? ListingsColumnCount { get; set; }
        public int? ListingsLayout { get; set; }
        public bool? ListingsShowDate { get; set; }
        public bool? ListingsShowPrice { get; set; }
        public int? SalesGoal { get; set; }
        public int? SalesColumnCount { get; set; }
        public int? SalesLayout { get; set; }
        public bool? SalesShowDate { get; set; }
        public bool? SalesShowPrice { get; set; }
        public List<Property>? Properties { get; set; }
    }
}
