/*
 * A pharmacy record with contact details and a flag for electronic support. IsActive starts true
 * on a new instance.
 */
namespace ValmeRex.Data.Models
{
    public class Pharmacy : BaseEntity
    {
        public string Name { get; set; } = string.Empty;
        public string? Address { get; set; }
        public string? Phone { get; set; }
        public string? Fax { get; set; }
        public string? Email { get; set; }
        public string? LicenseNumber { get; set; }
        public bool SupportsElectronic { get; set; }
        public bool IsActive { get; set; } = true;
    }
}
