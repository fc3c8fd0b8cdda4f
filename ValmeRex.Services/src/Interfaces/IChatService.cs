/*
 * Chat contract covering conversation lists, opening one conversation, paging back through its
 * history, starting direct or group conversations, adding or leaving group members, sending, and
 * tracking read state. Every member takes an optional userId that defaults to null, so callers may
 * omit it. The Guid returned when a direct or group conversation starts has the same type as the
 * conversationId taken by the other members.
 */
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

public interface IChatService
{
    Task<OperationResult<List<ChatConversationDto>>> GetConversationsAsync(
        Guid? userId = null, CancellationToken cancellationToken = default);

    Task<OperationResult<ChatConversationDetailDto>> GetConversationAsync(
        Guid conversationId, Guid? userId = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Older messages are fetched relative to a DateTime cutoff rather than a page number, and come
    /// back as one ChatMessagePageDto.
    /// </summary>
    Task<OperationResult<ChatMessagePageDto>> GetOlderMessagesAsync(
        Guid conversationId, DateTime before, Guid? userId = null,
        CancellationToken cancellationToken = default);

    Task<OperationResult<List<ChatUserDto>>> GetColleaguesAsync(
        Guid? userId = null, CancellationToken cancellationToken = default);

    Task<OperationResult<Guid>> StartDirectConversationAsync(
        Guid otherUserId, Guid? userId = null, CancellationToken cancellationToken = default);

    Task<OperationResult<Guid>> CreateGroupAsync(
        string title, List<Guid> memberUserIds, Guid? userId = null,
        CancellationToken cancellationToken = default);

    Task<OperationResult> AddGroupMembersAsync(
        Guid conversationId, List<Guid> memberUserIds, Guid? userId = null,
        CancellationToken cancellationToken = default);

    Task<OperationResult> LeaveGroupAsync(
        Guid conversationId, Guid? userId = null, CancellationToken cancellationToken = default);
    Task<OperationResult<ChatMessageDto>> SendMessageAsync(
        Guid conversationId, string text, Guid? userId = null,
        CancellationToken cancellationToken = default);

    Task<OperationResult> MarkReadAsync(
        Guid conversationId, Guid? userId = null, CancellationToken cancellationToken = default);

    Task<OperationResult<int>> GetUnreadCountAsync(
        Guid? userId = null, CancellationToken cancellationToken = default);
}
