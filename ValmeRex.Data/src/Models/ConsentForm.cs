/*
 * Defines three entity types for patient consent. ConsentFormTemplate holds reusable HTML wording.
 * PatientConsent records one patient's consent against a template through a required template key
 * and navigation. ConsentForm stands alone: it carries its own text, grant and revocation flags,
 * and signer details. Its template link is only an optional key.
 */
namespace ValmeRex.Data.Models
{
    /// <summary>
    /// A reusable consent form template (e.g. Surgical Procedure, HIV Testing).
    /// Content is stored as HTML.
    /// </summary>
    public class ConsentFormTemplate : NamedEntity
    {
        public string? Description { get; set; }
        public string ContentHtml { get; set; } = string.Empty;
        public string? Category { get; set; }
        /// <summary>
        /// Only a flag; nothing in this class makes the witness fields on PatientConsent required.
        /// </summary>
        public bool RequiresWitness { get; set; }
        public int? ValidityDays { get; set; }
        public bool IsActive { get; set; } = true;
    }

    /// <summary>
    /// A patient's consent against a <see cref="ConsentFormTemplate"/>.
    /// </summary>
    public class PatientConsent : BaseEntity
    {
        public Guid PatientId { get; set; }
        public Patient Patient { get; set; } = null!;
        public Guid ConsentFormTemplateId { get; set; }
        public ConsentFormTemplate ConsentFormTemplate { get; set; } = null!;
        public Guid? ExaminationId { get; set; }
        public DateTime ConsentDate { get; set; } = DateTime.UtcNow;
        public DateTime? ExpiryDate { get; set; }
        /// <summary>
        /// Signature captured on the device. Optional.
        /// </summary>
        public string? SignatureData { get; set; }
        public string? WitnessName { get; set; }
        public string? WitnessSignatureData { get; set; }
        /// <summary>
        /// No initializer, so a new record starts at the enum's zero value until it is set.
        /// </summary>
        public ConsentStatus Status { get; set; }
        public string? Notes { get; set; }
        public Guid? CollectedByUserId { get; set; }
    }

    public class ConsentForm : BaseEntity
    {
        public Guid PatientId { get; set; }
        public ConsentType Type { get; set; }
        /// <summary>
        /// A plain nullable Guid with no navigation property, unlike PatientConsent's template
        /// link.
        /// </summary>
        public Guid? ConsentTemplateId { get; set; }
        public Guid? ExaminationId { get; set; }
        public string? ConsentText { get; set; }
        public bool IsGranted { get; set; }
        /// <summary>
        /// Unlike PatientConsent's ConsentDate, this has no default and stays DateTime.MinValue
        /// unless assigned.
        /// </summary>
        public DateTime ConsentDate { get; set; }
        public string? SignatureData { get; set; }
        public string? SignedByName { get; set; }
        public string? SignerRelationship { get; set; }
        public string? WitnessName { get; set; }
        public Guid? ObtainedByEmployeeId { get; set; }
        public string? Notes { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public Patient Patient { get; set; } = null!;
        /// <summary>
        /// Independent of IsGranted, so a granted form can also be marked revoked, with RevokedDate
        /// left null if unset.
        /// </summary>
        public bool IsRevoked { get; set; }
        public DateTime? RevokedDate { get; set; }
        public Employee? ObtainedByEmployee { get; set; }
    }
}
