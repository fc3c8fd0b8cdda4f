/*
 * Carries one scheduled dose of a medication for a patient: when it was due, whether and when it
 * was taken, why it was missed, and an optional adherence percentage, with the patient's and
 * medication's names stored beside their ids.
 */
namespace ValmeRex.Services.DTOs;

public class MedicationAdherenceDto
{
    public decimal? AdherencePercentage { get; set; }
    public Guid Id { get; set; }
    public string MedicationName { get; set; } = string.Empty;
    /// <summary>
    /// MedicationStatementId is nullable, so a dose may be recorded with no statement linked.
    /// </summary>
    public Guid? MedicationStatementId { get; set; }
    public string? MissedReason { get; set; }
    public string? Notes { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public DateTime ScheduledDate { get; set; }
    public string Source { get; set; } = string.Empty;
    public DateTime? TakenDate { get; set; }
    public bool WasTaken { get; set; }
}
