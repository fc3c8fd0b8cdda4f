/*
 * One message body sent by a user in a conversation at a given time.
 */
namespace ValmeRex.Data.Models;

public class ChatMessage : BaseEntity
{
    public string Body { get; set; } = string.Empty;
    public Guid ConversationId { get; set; }
    public Guid SenderUserId { get; set; }
    public DateTime SentAt { get; set; }
    public ChatConversation Conversation { get; set; } = null!;
}
