/*
 * A chat conversation, either direct or group, owning its messages and participants, where
 * DirectKey is optional text.
 */
namespace ValmeRex.Data.Models;

public class ChatConversation : BaseEntity
{
    public Guid CreatedByUserId { get; set; }
    public string? DirectKey { get; set; }
    public bool IsGroup { get; set; }
    public string? Title { get; set; }
    public ICollection<ChatMessage> Messages { get; set; } = new List<ChatMessage>();
    /// <summary>
    /// Both collections start empty, never null.
    /// </summary>
    public ICollection<ChatParticipant> Participants { get; set; } = new List<ChatParticipant>();
}
