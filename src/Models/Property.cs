namespace BelleFen.DigitalDispalySignage.Models
{
    /// <summary>
    /// One row of a sales-and-listings screen: a listing, a sale, or both.
    /// </summary>
    public class Property
    {
        public string? AgentTeam { get; set; }
        public string? PropertyAddress { get; set; }
        public DateTime? ListDate { get; set; }
        public decimal? ListPrice { get; set; }
        public bool? IsSold { get; set; }
        public string? SaleType { get; set; }
        public DateTime? SaleDate { get; set; }
        public decimal? SalePrice { get; set; }
    }
}
