/*
 * One link of an audit chain: the entity and action recorded, a data snapshot, and the previous
 * and current hashes as strings. SequenceNumber is nullable, and both hashes default to empty
 * strings rather than null.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class AuditChainDto
{
    public Guid Id { get; set; }
    public int? SequenceNumber { get; set; }
    public string EntityType { get; set; } = string.Empty;
    public Guid EntityId { get; set; }
    public string? Action { get; set; }
    public string? PerformedBy { get; set; }
    public DateTime Timestamp { get; set; }
    public string? DataSnapshot { get; set; }
    public string PreviousHash { get; set; } = string.Empty;
    public string CurrentHash { get; set; } = string.Empty;
}
