namespace ValmeRex.Shared.UI.Components.TeamChat;

/// <summary>
/// The people picked in <see cref="ChatPeopleDialog"/>. One person starts a direct conversation,
/// more start a group named <see cref="GroupName"/> (or join the open group).
/// </summary>
public sealed record ChatPeopleSelection(List<Guid> UserIds, string? GroupName);
