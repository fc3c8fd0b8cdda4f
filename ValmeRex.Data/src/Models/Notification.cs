/*
 * Stores a notification with title, message, type and priority, an optional target user, link,
 * related entity reference and expiry, and its read state.
 */
namespace ValmeRex.Data.Models
{
    public class Notification : BaseEntity
    {
        public Guid? UserId { get; set; }
        public string Title { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
        public NotificationType Type { get; set; }
        public NotificationPriority Priority { get; set; }
        public string? LinkUrl { get; set; }
        public string? RelatedEntityType { get; set; }
        public Guid? RelatedEntityId { get; set; }
        public DateTime? ExpiresAt { get; set; }
        /// <summary>
        /// IsRead and ReadAt are stored separately; nothing here sets one from the other.
        /// </summary>
        public bool IsRead { get; set; }
        public DateTime? ReadAt { get; set; }
    }
}
