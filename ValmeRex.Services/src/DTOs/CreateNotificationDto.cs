/*
 * Request to create a notification for an optional user, with a type, priority, link, related
 * record and expiry.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CreateNotificationDto
{
    public Guid? UserId { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? Message { get; set; }
    public string Type { get; set; } = string.Empty;
    public string Priority { get; set; } = string.Empty;
    public string LinkUrl { get; set; } = string.Empty;
    public string RelatedEntityType { get; set; } = string.Empty;
    public Guid? RelatedEntityId { get; set; }
    /// <summary>
    /// Non-nullable, so an unset expiry is DateTime.MinValue.
    /// </summary>
    public DateTime ExpiresAt { get; set; }
}
