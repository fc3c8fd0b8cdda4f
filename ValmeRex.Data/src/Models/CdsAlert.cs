/*
 * An alert raised for a patient, with severity, status, trigger time, acknowledgement time and an
 * optional override reason.
 */
namespace ValmeRex.Data.Models;

public class CdsAlert : BaseEntity
{
    public Patient Patient { get; set; } = null!;
    public CdsAlertStatus Status { get; set; }
    public DateTime? AcknowledgedAt { get; set; }
    public string? OverrideReason { get; set; }
    public Guid PatientId { get; set; }
    public CdsAlertSeverity Severity { get; set; }
    public string? AlertMessage { get; set; }
    public DateTime TriggeredAt { get; set; }
}
