namespace BelleFen.DigitalDispalySignage.Models
{
    public class RegistrationResult
    {
        public string? Status { get; set; }
        public string? Message { get; set; }
    }
}
