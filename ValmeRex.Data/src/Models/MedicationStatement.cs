/*
 * Records a medication a patient is reported to take: dose, frequency, route, status, effective
 * period, the date it was asserted, its source and who recorded it.
 */
namespace ValmeRex.Data.Models
{
    public class MedicationStatement : BaseEntity
    {
        public Guid PatientId { get; set; }
        public Guid? MedicationId { get; set; }
        /// <summary>
        /// The name is required while MedicationId is optional, so a statement can exist for a
        /// medication with no catalogue row.
        /// </summary>
        public string MedicationName { get; set; } = string.Empty;
        public string? Dosage { get; set; }
        public string? Frequency { get; set; }
        public string? Route { get; set; }
        public MedicationStatementStatus Status { get; set; }
        public DateTime? EffectiveStart { get; set; }
        public DateTime? EffectiveEnd { get; set; }
        public DateTime DateAsserted { get; set; }
        public string? InformationSource { get; set; }
        public string? ReasonForUse { get; set; }
        public string? Notes { get; set; }
        public Guid? RecordedByEmployeeId { get; set; }

        public Patient Patient { get; set; } = null!;
        public Medication? Medication { get; set; }
        public Employee? RecordedByEmployee { get; set; }
    }
}
