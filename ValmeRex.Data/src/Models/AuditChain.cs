/*
 * One audit entry carrying a data snapshot plus PreviousHash and CurrentHash strings, with an
 * optional sequence number.
 */
namespace ValmeRex.Data.Models;

public class AuditChain : BaseEntity
{
    public int? SequenceNumber { get; set; }
    public string EntityType { get; set; } = string.Empty;
    public Guid EntityId { get; set; }
    public string? Action { get; set; }
    public string? PerformedBy { get; set; }
    public DateTime Timestamp { get; set; }
    public string? DataSnapshot { get; set; }
    /// <summary>
    /// Nullable, so an entry can have no previous hash.
    /// </summary>
    public string? PreviousHash { get; set; }
    public string CurrentHash { get; set; } = string.Empty;
}
