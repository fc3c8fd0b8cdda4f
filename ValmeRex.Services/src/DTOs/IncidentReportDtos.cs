/*
 * Two shapes for a safety incident report: a read shape with display names and a resolution date,
 * and a create/update shape that also carries investigation notes and an anonymity flag. The read
 * shape stores IncidentType as a string, while the input shape uses the IncidentType enum from the
 * data models.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class IncidentReportDto
{
    public Guid Id { get; set; }
    public string IncidentNumber { get; set; } = string.Empty;
    public string? Description { get; set; }
    public DateTime IncidentDate { get; set; }
    public string? Location { get; set; }
    public string IncidentType { get; set; } = string.Empty;
    public IncidentSeverity Severity { get; set; }
    public IncidentReportStatus Status { get; set; }
    public Guid? PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid? ReportedByEmployeeId { get; set; }
    public string? ReportedByName { get; set; }
    public string? ImmediateActions { get; set; }
    public string? RootCause { get; set; }
    public string? CorrectiveActions { get; set; }
    public string? Notes { get; set; }
    public string? Title { get; set; }
    public string? ReportedBy { get; set; }
    public DateTime? ResolvedDate { get; set; }
    /// <summary>
    /// Yields the name of the enum member held in Severity, recomputed on each read; an undefined
    /// numeric value comes out as its digits.
    /// </summary>
    public string SeverityName => Severity.ToString();
    public string StatusName => Status.ToString();
}

public class IncidentReportCreateUpdateDto
{
    /// <summary>
    /// Nullable here, whereas the read shape's Id is a non-null Guid.
    /// </summary>
    public Guid? Id { get; set; }
    public DateTime IncidentDate { get; set; }
    public string IncidentNumber { get; set; } = string.Empty;
    public string? Title { get; set; }
    public IncidentType IncidentType { get; set; }
    public string? Description { get; set; }
    public IncidentSeverity Severity { get; set; }
    public IncidentReportStatus Status { get; set; }
    public string? ReportedBy { get; set; }
    public string? Location { get; set; }
    public string? CorrectiveActions { get; set; }
    public Guid? PatientId { get; set; }
    public string? InvestigationNotes { get; set; }
    public string? RootCause { get; set; }
    public bool IsAnonymous { get; set; }
}
