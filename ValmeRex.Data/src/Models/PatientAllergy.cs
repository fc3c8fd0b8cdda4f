/*
 * Records a patient's allergy, optionally linked to a catalogued allergen, with free-text name and
 * type, severity, status, reaction, onset and resolution dates.
 */
namespace ValmeRex.Data.Models
{
    public class PatientAllergy : BaseEntity
    {
        public Guid PatientId { get; set; }
        public Guid? AllergenId { get; set; }
        /// <summary>
        /// AllergenName is required while AllergenId is optional, so an allergy can be recorded
        /// without a catalogue entry.
        /// </summary>
        public string AllergenName { get; set; } = string.Empty;
        public string? AllergenType { get; set; }
        public AllergyType Type { get; set; }
        public string Severity { get; set; } = string.Empty;
        public AllergyStatus Status { get; set; }
        public string? Reaction { get; set; }
        public DateTime? OnsetDate { get; set; }
        public DateTime? ResolvedDate { get; set; }
        public string? VerifiedBy { get; set; }
        public bool IsActive { get; set; } = true;
        public string? Notes { get; set; }

        public Patient Patient { get; set; } = null!;
        public Allergen? Allergen { get; set; }
    }
}
