/*
 * Records one action on an entity, with who did it, when it happened, the old and new values as
 * text, and an IP address.
 */
namespace ValmeRex.Data.Models;

public class AuditLog : BaseEntity
{
    /// <summary>
    /// UserId and EntityId are nullable, so an entry can lack a user or a target.
    /// </summary>
    public Guid? UserId { get; set; }
    public string? UserName { get; set; }
    public AuditAction Action { get; set; }
    public string EntityType { get; set; } = string.Empty;
    public Guid? EntityId { get; set; }
    public string? Description { get; set; }
    public DateTime Timestamp { get; set; }
    public string? OldValues { get; set; }
    public string? NewValues { get; set; }
    public string? IpAddress { get; set; }
}
