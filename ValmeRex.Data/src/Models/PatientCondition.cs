/*
 * Records a condition for a patient with a code and name, category, clinical and verification
 * status, severity, body site, onset, abatement and recorded dates, and who recorded it.
 */
namespace ValmeRex.Data.Models
{
    public class PatientCondition : BaseEntity
    {
        public Guid PatientId { get; set; }
        /// <summary>
        /// ChronicId optionally links the entry to a Chronic record; EncounterId has no navigation
        /// property here.
        /// </summary>
        public Guid? ChronicId { get; set; }
        public Guid? EncounterId { get; set; }
        public string ConditionCode { get; set; } = string.Empty;
        public string ConditionName { get; set; } = string.Empty;
        public PatientConditionCategory Category { get; set; }
        public PatientConditionClinicalStatus ClinicalStatus { get; set; }
        public PatientConditionVerification VerificationStatus { get; set; }
        public ConditionSeverity Severity { get; set; }
        public string? BodySite { get; set; }
        public DateTime? OnsetDate { get; set; }
        public DateTime? AbatementDate { get; set; }
        public DateTime RecordedDate { get; set; }
        public Guid? RecordedByEmployeeId { get; set; }
        public string? Notes { get; set; }

        public Patient Patient { get; set; } = null!;
        public Chronic? Chronic { get; set; }
        public Employee? RecordedByEmployee { get; set; }
    }
}
