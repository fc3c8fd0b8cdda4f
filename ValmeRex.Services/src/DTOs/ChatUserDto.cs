/*
 * A chat participant's identifier, display name and username, with both names defaulting to empty.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ChatUserDto
{
    public Guid Id { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
}
