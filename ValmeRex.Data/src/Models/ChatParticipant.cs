/*
 * A user's membership in a conversation, with a display name and optional last-read and leave
 * times.
 */
namespace ValmeRex.Data.Models;

public class ChatParticipant : BaseEntity
{
    public Guid ConversationId { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public DateTime? LastReadAt { get; set; }
    public DateTime? LeftAt { get; set; }
    public Guid UserId { get; set; }
    public ChatConversation Conversation { get; set; } = null!;
}
