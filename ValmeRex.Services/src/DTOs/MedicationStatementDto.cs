/*
 * Reads back one medication statement for a patient. It holds the medication, dose, route,
 * frequency and reason for use, the period it covers, when it was asserted and by whom, and a
 * MedicationStatementStatus from ValmeRex.Data.Models.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class MedicationStatementDto
{
    public DateTime DateAsserted { get; set; }
    public string Dosage { get; set; } = string.Empty;
    /// <summary>
    /// EffectiveEnd and EffectiveStart are both nullable, so either end of the period may be left
    /// open.
    /// </summary>
    public DateTime? EffectiveEnd { get; set; }
    public DateTime? EffectiveStart { get; set; }
    public string Frequency { get; set; } = string.Empty;
    public Guid Id { get; set; }
    public string InformationSource { get; set; } = string.Empty;
    /// <summary>
    /// MedicationId may be null while MedicationName still holds text, because the name is stored
    /// in its own field.
    /// </summary>
    public Guid? MedicationId { get; set; }
    public string MedicationName { get; set; } = string.Empty;
    public string? Notes { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public string ReasonForUse { get; set; } = string.Empty;
    public Guid? RecordedByEmployeeId { get; set; }
    public string RecordedByName { get; set; } = string.Empty;
    public string Route { get; set; } = string.Empty;
    public MedicationStatementStatus Status { get; set; }
}
