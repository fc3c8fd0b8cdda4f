/*
 * Logs whether a patient took a scheduled dose, when and why not, optionally tied to a medication
 * statement, with the medication name kept as text.
 */
namespace ValmeRex.Data.Models
{
    public class MedicationAdherence : BaseEntity
    {
        public Guid PatientId { get; set; }
        public Guid? MedicationStatementId { get; set; }
        public string MedicationName { get; set; } = string.Empty;
        public DateTime ScheduledDate { get; set; }
        public DateTime? TakenDate { get; set; }
        public bool WasTaken { get; set; }
        public string? MissedReason { get; set; }
        /// <summary>
        /// An optional stored figure, not computed here from the WasTaken entries.
        /// </summary>
        public decimal? AdherencePercentage { get; set; }
        public string? Source { get; set; }
        public string? Notes { get; set; }

        public Patient Patient { get; set; } = null!;
    }
}
