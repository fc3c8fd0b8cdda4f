/*
 * Records an incident with a number, title, type, severity, status, date, location, description
 * and immediate actions. It then holds the investigation details: root cause, corrective and
 * preventive actions, and resolution and closing dates.
 */
namespace ValmeRex.Data.Models;

public class IncidentReport : BaseEntity
{
    public string IncidentNumber { get; set; } = string.Empty;
    public string? Title { get; set; }
    public IncidentType IncidentType { get; set; }
    public DateTime IncidentDate { get; set; }
    public string? Location { get; set; }
    public IncidentSeverity Severity { get; set; }
    public IncidentReportStatus Status { get; set; }
    public string? Description { get; set; }
    public string? ImmediateActions { get; set; }
    /// <summary>
    /// PatientId is optional, so an incident need not involve a patient.
    /// </summary>
    public Guid? PatientId { get; set; }
    /// <summary>
    /// ReportedBy holds a name as text, beside the optional ReportedByEmployeeId.
    /// </summary>
    public string? ReportedBy { get; set; }
    public Guid? ReportedByEmployeeId { get; set; }
    public Guid? InvestigatedByEmployeeId { get; set; }
    /// <summary>
    /// IsAnonymous starts false.
    /// </summary>
    public bool IsAnonymous { get; set; }
    public string? InvestigationNotes { get; set; }
    public string? RootCause { get; set; }
    public string? CorrectiveActions { get; set; }
    public string? PreventiveMeasures { get; set; }
    /// <summary>
    /// ResolvedDate and ClosedDate are separate nullable dates.
    /// </summary>
    public DateTime? ResolvedDate { get; set; }
    public DateTime? ClosedDate { get; set; }
    public string? Notes { get; set; }

    public virtual Patient? Patient { get; set; }
    public virtual Employee? ReportedByEmployee { get; set; }
    public virtual Employee? InvestigatedByEmployee { get; set; }
}
