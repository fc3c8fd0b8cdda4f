/*
 * One audit log entry: who acted, on which entity, with what action and description, the old and
 * new values as strings, and an IP address. Every field except Id and Timestamp may be null.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class AuditLogDto
{
    public Guid Id { get; set; }
    public Guid? UserId { get; set; }
    public string? UserName { get; set; }
    public string? Action { get; set; }
    public string? EntityType { get; set; }
    public Guid? EntityId { get; set; }
    public string? Description { get; set; }
    public DateTime Timestamp { get; set; }
    public string? OldValues { get; set; }
    public string? NewValues { get; set; }
    public string? IpAddress { get; set; }
}
