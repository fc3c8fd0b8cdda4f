namespace ValmeRex.Data.Models;

/// <summary>
/// A logged event, purged by the data-retention policy for "EventLog".
/// </summary>
public class EventLog : BaseEntity
{
    public DateTime OccurredAt { get; set; } = DateTime.UtcNow;
    public string EventType { get; set; } = string.Empty;
    public string? EntityType { get; set; }
    public Guid? EntityId { get; set; }
    public string? PayloadJson { get; set; }
    public Guid? TriggeredByUserId { get; set; }
    public bool IsDispatched { get; set; }
}
