namespace ValmeRex.Data.Models;

/// <summary>
/// Links an employee's schedule to an outside calendar (or a subscribed feed).
/// </summary>
public class ExternalCalendarLink : BaseEntity
{
    public Guid EmployeeId { get; set; }
    public string Provider { get; set; } = string.Empty;
    public string ExternalCalendarId { get; set; } = string.Empty;
    public string SyncDirection { get; set; } = "Bidirectional";
    public bool SyncEnabled { get; set; } = true;
    public DateTime? LastSyncDate { get; set; }

    public virtual Employee? Employee { get; set; }
}
