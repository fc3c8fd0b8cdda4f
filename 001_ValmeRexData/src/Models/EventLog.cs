namespace ValmeRex.Data.Models;

/// <summary>
/// A logged event, purged by the data-retention policy for "EventLog".
/// </summary>
public class EventLog : BaseEntity
{
    public DateTime OccurredAt { get; set; } = DateTime.UtcNow;
}
