/*
 * Reads back one diagnosed condition for a patient. It holds the code and name, body site,
 * category, clinical and verification status, severity, onset and abatement dates, and who
 * recorded it, using enums from ValmeRex.Data.Models.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class PatientConditionDto
{
    /// <summary>
    /// AbatementDate is nullable, so a condition may have no end date.
    /// </summary>
    public DateTime? AbatementDate { get; set; }
    public string BodySite { get; set; } = string.Empty;
    public PatientConditionCategory Category { get; set; }
    /// <summary>
    /// ChronicId is an optional link held apart from ConditionCode.
    /// </summary>
    public Guid? ChronicId { get; set; }
    public PatientConditionClinicalStatus ClinicalStatus { get; set; }
    public string ConditionCode { get; set; } = string.Empty;
    public string ConditionName { get; set; } = string.Empty;
    public Guid Id { get; set; }
    public string? Notes { get; set; }
    public DateTime? OnsetDate { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public Guid? RecordedByEmployeeId { get; set; }
    public string? RecordedByName { get; set; }
    public DateTime RecordedDate { get; set; }
    public ConditionSeverity Severity { get; set; }
    public PatientConditionVerification VerificationStatus { get; set; }
}
