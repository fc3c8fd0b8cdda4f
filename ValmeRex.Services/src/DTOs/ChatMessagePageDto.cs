/*
 * A page of chat messages plus a flag for whether older ones remain.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ChatMessagePageDto
{
    public List<ChatMessageDto> Messages { get; set; } = new();
    public bool HasOlderMessages { get; set; }
}
