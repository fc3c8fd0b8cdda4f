/*
 * Describes one adverse event for a patient, with category, severity, outcome and seriousness
 * fields and the recorder's id and name. SuspectEntities starts as an empty list, so items can be
 * added without a null check.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class AdverseEventDto
{
    public AdverseEventCategory Category { get; set; }
    public AdverseEventSeverity Severity { get; set; }
    public string? Description { get; set; }
    public string? Outcome { get; set; }
    public string? ActionTaken { get; set; }
    public bool IsSerious { get; set; }
    public string? SeriousnessReason { get; set; }
    public string? Notes { get; set; }
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid? RecordedByEmployeeId { get; set; }
    public string? RecordedByName { get; set; }
    public string? EventType { get; set; }
    /// <summary>
    /// EventDate is required and is DateTime.MinValue if never set, while DetectedDate may be null.
    /// </summary>
    public DateTime EventDate { get; set; }
    public DateTime? DetectedDate { get; set; }
    public List<AdverseEventSuspectEntityDto> SuspectEntities { get; set; } = new();
}
