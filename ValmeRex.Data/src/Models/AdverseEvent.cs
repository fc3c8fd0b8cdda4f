namespace ValmeRex.Data.Models;

/// <summary>
/// Describes one adverse event for a patient, including its category, severity, seriousness,
/// outcome and the suspected causes in SuspectEntities.
/// </summary>
public class AdverseEvent : BaseEntity
{
    public AdverseEventCategory Category { get; set; }
    public AdverseEventSeverity Severity { get; set; }
    public string? Description { get; set; }
    public string? Outcome { get; set; }
    public string? ActionTaken { get; set; }
    public bool IsSerious { get; set; }
    public string? SeriousnessReason { get; set; }
    public string? Notes { get; set; }
    public Guid PatientId { get; set; }
    /// <summary>
    /// The null! initialiser only silences nullable warnings, so the reference stays null until
    /// something assigns it.
    /// </summary>
    public Patient Patient { get; set; } = null!;
    public Guid? RecordedByEmployeeId { get; set; }
    public Employee? RecordedByEmployee { get; set; }
    public string? EventType { get; set; }
    public DateTime EventDate { get; set; }
    public DateTime? DetectedDate { get; set; }
    /// <summary>
    /// Starts as an empty list, so a new event never has a null collection.
    /// </summary>
    public ICollection<AdverseEventSuspectEntity> SuspectEntities { get; set; } = new List<AdverseEventSuspectEntity>();
}
