using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// One sync batch's validation for the team-chat records.
/// </summary>
internal sealed class ChatSyncRules(
    ClinicDbContext context, Guid tenantId, Guid? actorUserId, DateTime now)
{
    // Records accepted earlier in this batch, which the database does not hold yet.
    private readonly List<ChatConversation> _acceptedConversations = [];
    private readonly List<ChatParticipant> _acceptedParticipants = [];

    /// <summary>Whether a record type is one this service synchronizes.</summary>
    public static bool Handles(Type type) =>
        type == typeof(ChatConversation)
        || type == typeof(ChatParticipant)
        || type == typeof(ChatMessage);

    /// <summary>
    /// Orders records before any record that references them: conversations
    /// first, then participants, then messages, however the client listed them.
    /// </summary>
    public static int Order(Type type) =>
        type == typeof(ChatConversation) ? 0
            : type == typeof(ChatParticipant) ? 1 : 2;

    /// <summary>
    /// Decides one change to a chat record. The actor is always the signed-in
    /// user.
    /// </summary>
    public async Task<ChatSyncDecision> DecideAsync(
        SyncMutationOperation operation,
        BaseEntity candidate,
        BaseEntity? current,
        CancellationToken cancellationToken)
    {
        if (actorUserId is not { } actor)
            return ChatSyncDecision.Reject("Sign in to sync team chat.");

        if (operation == SyncMutationOperation.Delete)
            return ChatSyncDecision.Reject("Team chat records cannot be deleted.");

        return candidate switch
        {
            ChatConversation conversation =>
                await DecideConversationAsync(conversation, current as ChatConversation, actor, cancellationToken),
            ChatParticipant participant =>
                await DecideParticipantAsync(participant, current as ChatParticipant, actor, cancellationToken),
            ChatMessage message =>
                await DecideMessageAsync(message, current, actor, cancellationToken),
            _ => ChatSyncDecision.Reject("This team chat record is not supported.")
        };
    }

    /// <summary>
    /// Decides a new conversation. Only its creator may state it, and the fields of the other kind
    /// are cleared so that a group has no direct key and a direct conversation has no title.
    /// </summary>
    private async Task<ChatSyncDecision> DecideConversationAsync(
        ChatConversation conversation,
        ChatConversation? current,
        Guid actor,
        CancellationToken cancellationToken)
    {
        // Conversations are never edited; a change to one already here is stale.
        if (current is not null)
            return ChatSyncDecision.AlreadyApplied;

        if (conversation.CreatedByUserId != actor)
            return ChatSyncDecision.Reject("A conversation can only be started by the signed-in user.");

        if (conversation.IsGroup)
        {
            var title = conversation.Title?.Trim();
            // The limit applies after trimming, so "  Rota  " becomes "Rota", and a title of only
            // spaces is rejected.
            if (string.IsNullOrEmpty(title) || title.Length > 100)
                return ChatSyncDecision.Reject("Enter a name for the group.");

            conversation.Title = title;
            conversation.DirectKey = null;
        }
        else
        {
            // A direct conversation rides its directory key: the id, the key,
            // and the pair must all agree, which is what lets two devices that
            // start one "at once" converge on a single conversation.
            if (!ChatIds.TryParseDirectKey(conversation.DirectKey, out var first, out var second)
                || first != actor && second != actor
                || conversation.Id != ChatIds.DirectConversation(tenantId, conversation.DirectKey))
                return ChatSyncDecision.Reject("Conversation not found.");

            var both = first == actor ? second : first;
            if (await FindClinicMemberNameAsync(both, cancellationToken) is null)
                return ChatSyncDecision.Reject("That user is not a member of this clinic.");

            conversation.Title = null;
        }

        // Recorded so that participants later in this batch can find a conversation that the
        // database does not hold yet.
        _acceptedConversations.Add(conversation);
        return ChatSyncDecision.Apply;
    }

    /// <summary>
    /// Decides a participant row, either as a new member or as a change to an existing row.
    /// </summary>
    private async Task<ChatSyncDecision> DecideParticipantAsync(
        ChatParticipant participant,
        ChatParticipant? current,
        Guid actor,
        CancellationToken cancellationToken)
    {
        // A participant row's id is derived from its (conversation, user) pair —
        // stating another one is stating a row that does not exist.
        if (participant.Id != ChatIds.Participant(participant.ConversationId, participant.UserId))
            return ChatSyncDecision.Reject("Conversation not found.");

        // This batch is searched first. Order places conversations ahead of participants, so one
        // started in this batch is already here.
        var descriptor = _acceptedConversations
            .FirstOrDefault(c => c.Id == participant.ConversationId);
        // The query filters are bypassed, so tenant and deletion are checked here directly. A
        // conversation of another clinic gets the same "not found" reply.
        descriptor ??= await context.ChatConversations
            .IgnoreQueryFilters()
            .AsNoTracking()
            .FirstOrDefaultAsync(
                c => c.Id == participant.ConversationId
                    && c.TenantId == tenantId
                    && !c.IsDeleted,
                cancellationToken);
        if (descriptor is null)
            return ChatSyncDecision.Reject("Conversation not found.");

        if (current is not null)
        {
            // The row's identity and name stay as stored; the client only
            // moves its read and leave times.
            participant.UserId = current.UserId;
            participant.ConversationId = current.ConversationId;
            participant.DisplayName = current.DisplayName;

            if (current.UserId == actor)
            {
                // Clock skew could otherwise push the read time back, and in a
                // group a late copy of the row could undo the leaving.
                participant.LastReadAt = Later(current.LastReadAt, participant.LastReadAt);
                // In a group, a stored leave time always wins over the client's, so a user cannot
                // undo their own leaving this way. A direct conversation never carries a leave
                // time.
                participant.LeftAt = descriptor.IsGroup ? current.LeftAt ?? participant.LeftAt : null;
                _acceptedParticipants.Add(participant);
                return ChatSyncDecision.Apply;
            }

            // Another user's row changes only when an active member of the
            // group adds back someone who had left.
            var rejoining = descriptor.IsGroup && current.LeftAt is not null && participant.LeftAt is null;
            // The membership query runs only when the row actually goes from left to present. It
            // checks stored rows only, not rows accepted earlier in this batch.
            if (rejoining)
                rejoining = await IsActiveMemberAsync(descriptor.Id, actor, cancellationToken);
            // Any other change to someone else's row is dropped and reported as already applied,
            // not as an error.
            if (!rejoining)
                return ChatSyncDecision.AlreadyApplied;

            var name = await FindClinicMemberNameAsync(current.UserId, cancellationToken);
            if (name is null)
                return ChatSyncDecision.Reject("That user is not a member of this clinic.");

            participant.DisplayName = name;
            // A re-added member with no stated read time counts as having read up to now.
            participant.LastReadAt ??= now;
            _acceptedParticipants.Add(participant);
            return ChatSyncDecision.Apply;
        }

        // The display name always comes from the user record, never from the client.
        var memberName = await FindClinicMemberNameAsync(participant.UserId, cancellationToken);
        if (memberName is null)
            return ChatSyncDecision.Reject("That user is not a member of this clinic.");

        if (!descriptor.IsGroup)
        {
            // Only the pair named by the direct key belongs to a direct conversation.
            if (!ChatIds.TryParseDirectKey(descriptor.DirectKey, out var first, out var second)
                || participant.UserId != first && participant.UserId != second)
                return ChatSyncDecision.Reject("Conversation not found.");
        }

        // Adding a member takes having started the conversation in this batch
        // or being an active member of it already.
        var startedHere = _acceptedConversations.Contains(descriptor)
            && descriptor.CreatedByUserId == actor;
        if (!startedHere
            && !await IsActiveMemberAsync(descriptor.Id, actor, cancellationToken))
            return ChatSyncDecision.Reject("Conversation not found.");

        participant.DisplayName = memberName;
        // A direct conversation never carries a leave time.
        if (!descriptor.IsGroup)
            participant.LeftAt = null;
        _acceptedParticipants.Add(participant);
        return ChatSyncDecision.Apply;
    }

    /// <summary>
    /// Decides a new message. A message is accepted only from the signed-in sender, with a trimmed
    /// body of 1 to 4000 characters, into a conversation the sender belonged to at the send time.
    /// </summary>
    private async Task<ChatSyncDecision> DecideMessageAsync(
        ChatMessage message,
        BaseEntity? current,
        Guid actor,
        CancellationToken cancellationToken)
    {
        // Messages are never edited or deleted; a change to one already here
        // is stale.
        if (current is not null)
            return ChatSyncDecision.AlreadyApplied;

        if (message.SenderUserId != actor)
            return ChatSyncDecision.Reject("Messages can only be sent as the signed-in user.");

        var body = message.Body?.Trim();
        if (string.IsNullOrEmpty(body) || body.Length > 4000)
            return ChatSyncDecision.Reject("Type a message first.");
        message.Body = body;

        // A stated send time ahead of the server's clock is clock skew on the
        // device; left as is it would order the message wrongly.
        if (message.SentAt > now)
            message.SentAt = now;

        // You can send only to a conversation you were a member of at the
        // moment of the send.
        if (!await WasMemberAtAsync(message.ConversationId, actor, message.SentAt, cancellationToken))
            return ChatSyncDecision.Reject("Conversation not found.");

        return ChatSyncDecision.Apply;
    }

    /// <summary>
    /// Whether the user has a current membership row in a conversation of
    /// this clinic, checked in the database rather than through the query
    /// filters.
    /// </summary>
    private async Task<bool> IsActiveMemberAsync(
        Guid conversationId, Guid userId, CancellationToken cancellationToken) =>
        await context.ChatParticipants
            .IgnoreQueryFilters()
            .AnyAsync(
                p => p.TenantId == tenantId
                    && !p.IsDeleted
                    && p.ConversationId == conversationId
                    && p.UserId == userId
                    && p.LeftAt == null,
                cancellationToken);

    /// <summary>
    /// Whether the user's membership of a conversation covered a stated time
    /// — the user had not yet left by then. Covers records accepted earlier
    /// in this batch, since those were validated exactly as they will be read.
    /// </summary>
    private async Task<bool> WasMemberAtAsync(
        Guid conversationId, Guid userId, DateTime sentAt, CancellationToken cancellationToken)
    {
        // The last row accepted in this batch wins over earlier ones and over the database,
        // because it is what will be stored.
        var accepted = _acceptedParticipants.LastOrDefault(
            p => p.ConversationId == conversationId && p.UserId == userId);
        if (accepted is not null)
            return accepted.LeftAt is null || accepted.LeftAt >= sentAt;

        return await context.ChatParticipants
            .IgnoreQueryFilters()
            .AnyAsync(
                p => p.TenantId == tenantId
                    && !p.IsDeleted
                    && p.ConversationId == conversationId
                    && p.UserId == userId
                    && (p.LeftAt == null || p.LeftAt >= sentAt),
                cancellationToken);
    }

    /// <summary>The display name of an active user of this clinic, or null.</summary>
    private async Task<string?> FindClinicMemberNameAsync(Guid userId, CancellationToken cancellationToken) =>
        await context.UserTenants
            .IgnoreQueryFilters()
            .AsNoTracking()
            .Where(m => m.UserId == userId
                && m.MemberTenantId == tenantId
                && !m.IsDeleted
                && !m.User.IsDeleted
                && m.User.IsActive)
            .Select(m => m.User.DisplayName)
            .FirstOrDefaultAsync(cancellationToken);

    /// <summary>
    /// Returns the later of two optional times, or whichever one is set. With 10:05 and 10:02 it
    /// returns 10:05, with null and 10:02 it returns 10:02, and with both null it returns null.
    /// </summary>
    private static DateTime? Later(DateTime? a, DateTime? b) =>
        a.HasValue && b.HasValue ? (a > b ? a : b) : a ?? b;
}
