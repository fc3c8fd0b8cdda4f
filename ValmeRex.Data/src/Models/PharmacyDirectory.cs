/*
 * A directory listing of pharmacies keyed by PharmacyCode. Unlike Pharmacy, IsActive here starts
 * false on a new instance.
 */
namespace ValmeRex.Data.Models
{
    public class PharmacyDirectory : BaseEntity
    {
        public string PharmacyCode { get; set; } = string.Empty;
        public string PharmacyName { get; set; } = string.Empty;
        public string? Address { get; set; }
        public string? Phone { get; set; }
        public string? Email { get; set; }
        public bool AcceptsElectronic { get; set; }
        public bool IsActive { get; set; }
    }
}
