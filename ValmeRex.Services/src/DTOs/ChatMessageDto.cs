/*
 * One chat message with its sender's identifier and display name, body, send time and an IsMine
 * flag.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ChatMessageDto
{
    public Guid Id { get; set; }
    public Guid SenderUserId { get; set; }
    public string SenderName { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
    public DateTime SentAt { get; set; }
    public bool IsMine { get; set; }
}
