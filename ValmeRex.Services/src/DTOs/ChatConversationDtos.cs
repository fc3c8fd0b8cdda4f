/*
 * Describes chat conversations. A summary row is used for lists, and a detail view bundles that
 * summary with its members and a page of messages.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ChatConversationDto
{
    public Guid Id { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public bool IsGroup { get; set; }
    public int UnreadCount { get; set; }
    public DateTime? LastMessageAt { get; set; }
    public string? LastMessagePreview { get; set; }
}

public class ChatConversationDetailDto
{
    public ChatConversationDto Conversation { get; set; } = new();
    /// <summary>
    /// Both collections start empty rather than null.
    /// </summary>
    public List<ChatUserDto> Members { get; set; } = new();
    public List<ChatMessageDto> Messages { get; set; } = new();
    public bool HasOlderMessages { get; set; }
}
