/*
 * NotificationDto is one message with a type, priority, read state, expiry and an optional link to
 * a related entity. NotificationSummaryDto groups counts with a list of recent notifications.
 */
namespace ValmeRex.Services.DTOs;

public class NotificationDto
{
    public Guid Id { get; set; }
    /// <summary>
    /// UserId is nullable, so a notification may have no user set.
    /// </summary>
    public Guid? UserId { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public string Priority { get; set; } = string.Empty;
    public string? LinkUrl { get; set; }
    public string? RelatedEntityType { get; set; }
    public Guid? RelatedEntityId { get; set; }
    public bool IsRead { get; set; }
    public DateTime? ReadAt { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? ExpiresAt { get; set; }
}

public class NotificationSummaryDto
{
    /// <summary>
    /// The three counts are plain fields; nothing here derives them from RecentNotifications.
    /// </summary>
    public int TotalCount { get; set; }
    public int UnreadCount { get; set; }
    public int UrgentCount { get; set; }
    public List<NotificationDto> RecentNotifications { get; set; } = new();
}
