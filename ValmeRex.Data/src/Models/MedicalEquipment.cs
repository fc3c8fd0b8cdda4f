/*
 * Inventories a piece of medical equipment with asset tag, serial and model numbers, maker,
 * location, condition, purchase and warranty details and its next maintenance date.
 */
namespace ValmeRex.Data.Models
{
    public class MedicalEquipment : BaseEntity
    {
        public string Name { get; set; } = string.Empty;
        public string? AssetTag { get; set; }
        public string? SerialNumber { get; set; }
        public string? ModelNumber { get; set; }
        public string? ManufacturerName { get; set; }
        public string? Location { get; set; }
        public AssetCondition Condition { get; set; }
        public DateTime? PurchaseDate { get; set; }
        public decimal? PurchasePrice { get; set; }
        public DateTime? WarrantyExpiration { get; set; }
        public DateTime? NextMaintenanceDate { get; set; }
        /// <summary>
        /// No initializer, so new equipment starts inactive (false).
        /// </summary>
        public bool IsActive { get; set; }
        public string? Notes { get; set; }
    }
}
