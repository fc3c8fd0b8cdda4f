/*
 * Read shape for a CdsAlert raised for a patient, with its status, severity, trigger time and
 * acknowledgement details.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CdsAlertDto
{
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid Id { get; set; }
    public CdsAlertStatus Status { get; set; }
    public string? AlertMessage { get; set; }
    public CdsAlertSeverity Severity { get; set; }
    public DateTime? AcknowledgedAt { get; set; }
    public DateTime TriggeredAt { get; set; }
    public string? OverrideReason { get; set; }
    /// <summary>
    /// Enum ToString gives the member name, or the number if the value is not defined.
    /// </summary>
    public string SeverityName => Severity.ToString();
    public string StatusName => Status.ToString();
}
