/*
 * Data holder for a release: its dates, version, download URL and filename, and an Automatic flag
 * that is false unless set.
 */
namespace BelleFen.DigitalDispalySignage.Models
{
    public class Update
    {
        public DateTime? AvailableDate { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public DateTime? ReleaseDate { get; set; }
        public string? ReleaseVersion { get; set; }
        public string? DownloadUrl { get; set; }
        public string? DownloadFilename { get; set; }
        public bool Automatic { get; set; }

    }
}
