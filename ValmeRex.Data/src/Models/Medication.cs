/*
 * Describes a medication by generic name, dosage form, strength and maker, optionally classed
 * under a MedicationType through its id and navigation property.
 */
namespace ValmeRex.Data.Models
{
    public class Medication : NamedEntity
    {
        public string? GenericName { get; set; }
        public string? DosageForm { get; set; }
        public string? Strength { get; set; }
        public string? Manufacturer { get; set; }
        public string? Notes { get; set; }
        public Guid? MedicationTypeId { get; set; }
        public bool IsActive { get; set; }

        public MedicationType? MedicationType { get; set; }
    }
}
