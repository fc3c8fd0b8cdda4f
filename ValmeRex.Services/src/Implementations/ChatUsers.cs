using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Implementations;

/// <summary>How a chat member is described to a caller.</summary>
internal static class ChatUsers
{
    /// <summary>
    /// A blank or whitespace-only display name falls back to the username.
    /// </summary>
    public static ChatUserDto Create(Guid id, string displayName, string username) => new()
    {
        Id = id,
        DisplayName = string.IsNullOrWhiteSpace(displayName) ? username : displayName,
        Username = username
    };
}
