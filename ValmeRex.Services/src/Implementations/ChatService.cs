/*
 * Runs team chat for one clinic over three soft-deletable tables: conversations, per-user
 * participant rows and messages. Every public method first resolves the clinic and acting user
 * through TryGetCaller, then reads through tenant-filtered helpers. The participant row drives
 * everything: it grants access, its LastReadAt sets unread counts, and its LeftAt clips the
 * history a former member sees. Writes collect tracked changes, commit them with one
 * SaveChangesAsync, and only then call the optional notifier. Any exception is caught and returned
 * as a failure carrying its message.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Tenancy;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Team chat between the users of one clinic: direct conversations between two users and named
/// groups. Every call acts for the given user in the current clinic; a user sees only the
/// conversations they belong to, and after leaving a group only its messages up to the leaving.
/// </summary>
public class ChatService : IChatService
{
    /// <summary>Messages returned per page, newest first from the cut-off.</summary>
    private const int PageSize = 50;
    /// <summary>
    /// Longer bodies are cut to 80 characters plus an ellipsis, so a preview is at most 81
    /// characters.
    /// </summary>
    private const int PreviewLength = 80;

    private readonly DbContext _context;
    private readonly ITenantAccessor _tenantAccessor;
    private readonly IChatDirectory _directory;
    /// <summary>
    /// Optional: when it is null, every Notify call is skipped through the null-conditional
    /// operator.
    /// </summary>
    private readonly IChatActivityNotifier? _notifier;

    public ChatService(DbContext context, ITenantAccessor tenantAccessor, IChatDirectory directory, IChatActivityNotifier? notifier = null)
    {
        _context = context;
        _tenantAccessor = tenantAccessor;
        _directory = directory;
        _notifier = notifier;
    }

    /// <summary>
    /// The three helpers below apply the clinic and soft-delete filters, so queries built on them
    /// never see another clinic's rows or deleted ones.
    /// </summary>
    private IQueryable<ChatConversation> Conversations(Guid tenantId) =>
        _context.Set<ChatConversation>().Where(c => c.TenantId == tenantId && !c.IsDeleted);

    private IQueryable<ChatParticipant> Participants(Guid tenantId) =>
        _context.Set<ChatParticipant>().Where(p => p.TenantId == tenantId && !p.IsDeleted);

    private IQueryable<ChatMessage> Messages(Guid tenantId) =>
        _context.Set<ChatMessage>().Where(m => m.TenantId == tenantId && !m.IsDeleted);

    public async Task<OperationResult<List<ChatConversationDto>>> GetConversationsAsync(
        Guid? userId = null, CancellationToken cancellationToken = default)
    {
        try
        {
            if (!TryGetCaller(userId, out var tenantId, out var user))
                return OperationResult<List<ChatConversationDto>>.Failure(SignInMessage);

            // Only current memberships count here, so a group the user has left drops out of the
            // list.
            var memberships = await Participants(tenantId).AsNoTracking()
                .Where(p => p.UserId == user && p.LeftAt == null)
                .ToListAsync(cancellationToken);
            var ids = memberships.Select(p => p.ConversationId).ToList();
            var conversations = await Conversations(tenantId).AsNoTracking()
                .Where(c => ids.Contains(c.Id))
                .ToListAsync(cancellationToken);
            // Includes participants who have left, so a direct conversation can still be named
            // after the other person.
            var participants = await Participants(tenantId).AsNoTracking()
                .Where(p => ids.Contains(p.ConversationId))
                .ToListAsync(cancellationToken);

            var result = new List<ChatConversationDto>(conversations.Count);
            foreach (var conversation in conversations)
            {
                var membership = memberships.First(p => p.ConversationId == conversation.Id);
                // Runs two queries per conversation, the newest message and the unread count, so
                // the round trips grow with the number of conversations.
                var last = await Messages(tenantId).AsNoTracking()
                    .Where(m => m.ConversationId == conversation.Id)
                    .OrderByDescending(m => m.SentAt)
                    .FirstOrDefaultAsync(cancellationToken);
                var unread = await UnreadQuery(tenantId, membership).CountAsync(cancellationToken);
                result.Add(MapConversation(conversation, participants.Where(p => p.ConversationId == conversation.Id), user, last, unread));
            }

            // The most recent activity comes first; a conversation with no messages counts from
            // its creation.
            return OperationResult<List<ChatConversationDto>>.Success(result
                .OrderByDescending(c => c.LastMessageAt ?? conversations.First(x => x.Id == c.Id).CreatedAt)
                .ToList());
        }
        catch (Exception ex) { return OperationResult<List<ChatConversationDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ChatConversationDetailDto>> GetConversationAsync(
        Guid conversationId, Guid? userId = null, CancellationToken cancellationToken = default)
    {
        try
        {
            if (!TryGetCaller(userId, out var tenantId, out var user))
                return OperationResult<ChatConversationDetailDto>.Failure(SignInMessage);

            var conversation = await Conversations(tenantId).AsNoTracking()
                .FirstOrDefaultAsync(c => c.Id == conversationId, cancellationToken);
            // Any membership row counts here, including one that has left, so a former group
            // member can still open the conversation, and PageAsync then clips the history at the
            // leaving. A missing conversation and a missing membership return the same message.
            var membership = conversation is null ? null : await Participants(tenantId).AsNoTracking()
                .FirstOrDefaultAsync(p => p.ConversationId == conversationId && p.UserId == user, cancellationToken);
            if (conversation is null || membership is null)
                return OperationResult<ChatConversationDetailDto>.Failure(NotFoundMessage);

            var participants = await Participants(tenantId).AsNoTracking()
                .Where(p => p.ConversationId == conversationId)
                .ToListAsync(cancellationToken);
            // A null cut-off asks for the newest page.
            var (messages, hasOlder) = await PageAsync(tenantId, conversationId, membership, null, participants, user, cancellationToken);
            // Messages come oldest first, so the last one is the newest the caller may see. It is
            // rewrapped as a ChatMessage because MapConversation reads Body and SentAt from one.
            var last = messages.LastOrDefault();
            var unread = await UnreadQuery(tenantId, membership).CountAsync(cancellationToken);

            // Members lists only people still in the conversation, sorted by name, while sender
            // names on messages also cover people who have left.
            return OperationResult<ChatConversationDetailDto>.Success(new ChatConversationDetailDto
            {
                Conversation = MapConversation(conversation, participants, user, last is null ? null : new ChatMessage
                {
                    Id = last.Id, Body = last.Body, SentAt = last.SentAt, SenderUserId = last.SenderUserId
                }, unread),
                Members = participants
                    .Where(p => p.LeftAt == null)
                    .OrderBy(p => p.DisplayName)
                    .Select(p => new ChatUserDto { Id = p.UserId, DisplayName = p.DisplayName })
                    .ToList(),
                Messages = messages,
                HasOlderMessages = hasOlder
            });
        }
        catch (Exception ex) { return OperationResult<ChatConversationDetailDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ChatMessagePageDto>> GetOlderMessagesAsync(
        Guid conversationId, DateTime before, Guid? userId = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            if (!TryGetCaller(userId, out var tenantId, out var user))
                return OperationResult<ChatMessagePageDto>.Failure(SignInMessage);

            // As in GetConversationAsync, a membership that has left still grants access to the
            // messages up to the leaving.
            var membership = await Participants(tenantId).AsNoTracking()
                .FirstOrDefaultAsync(p => p.ConversationId == conversationId && p.UserId == user, cancellationToken);
            if (membership is null)
                return OperationResult<ChatMessagePageDto>.Failure(NotFoundMessage);

            var participants = await Participants(tenantId).AsNoTracking()
                .Where(p => p.ConversationId == conversationId)
                .ToListAsync(cancellationToken);
            // Only messages strictly older than the cut-off come back. Passing the SentAt of the
            // oldest message already held fetches the page just before it.
            var (messages, hasOlder) = await PageAsync(tenantId, conversationId, membership, before, participants, user, cancellationToken);
            return OperationResult<ChatMessagePageDto>.Success(new ChatMessagePageDto
            {
                Messages = messages,
                HasOlderMessages = hasOlder
            });
        }
        catch (Exception ex) { return OperationResult<ChatMessagePageDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<List<ChatUserDto>>> GetColleaguesAsync(
        Guid? userId = null, CancellationToken cancellationToken = default)
    {
        try
        {
            if (!TryGetCaller(userId, out _, out var user))
                return OperationResult<List<ChatUserDto>>.Failure(SignInMessage);

            // The directory, not the participant table, supplies the colleagues, and the caller is
            // left out.
            var members = await _directory.GetMembersAsync(cancellationToken);
            return OperationResult<List<ChatUserDto>>.Success(members
                .Where(m => m.Id != user)
                .OrderBy(m => m.DisplayName)
                .ToList());
        }
        catch (Exception ex) { return OperationResult<List<ChatUserDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<Guid>> StartDirectConversationAsync(
        Guid otherUserId, Guid? userId = null, CancellationToken cancellationToken = default)
    {
        try
        {
            if (!TryGetCaller(userId, out var tenantId, out var user))
                return OperationResult<Guid>.Failure(SignInMessage);
            // Talking to oneself is refused before the directory is read.
            if (otherUserId == user)
                return OperationResult<Guid>.Failure("Choose someone else to talk to.");

            // ToDictionary throws if the directory lists an id twice; the catch turns that into a
            // failure.
            var members = (await _directory.GetMembersAsync(cancellationToken)).ToDictionary(m => m.Id);
            if (!members.TryGetValue(otherUserId, out var other))
                return OperationResult<Guid>.Failure(NotMemberMessage);

            // The id follows from the pair, so starting the same conversation again, from either
            // side, opens the one that exists.
            var key = ChatIds.DirectKey(user, otherUserId);
            var id = ChatIds.DirectConversation(tenantId, key);
            // One timestamp serves the conversation and both participant rows.
            var now = DateTime.UtcNow;
            // Checks the unfiltered set: a row with the derived id, even a soft-deleted one,
            // already holds that key, so adding another would clash.
            if (!await _context.Set<ChatConversation>().AnyAsync(c => c.Id == id, cancellationToken))
            {
                _context.Set<ChatConversation>().Add(new ChatConversation
                {
                    Id = id,
                    TenantId = tenantId,
                    IsGroup = false,
                    DirectKey = key,
                    CreatedByUserId = user,
                    CreatedAt = now
                });
            }

            // The caller's name comes from the directory when they are listed there and is empty
            // otherwise; the other user was checked above.
            await EnsureParticipantAsync(tenantId, id, user, NameOf(members, user), now, cancellationToken);
            await EnsureParticipantAsync(tenantId, id, otherUserId, other.DisplayName, now, cancellationToken);
            // One save commits the conversation and both participant rows together.
            await _context.SaveChangesAsync(cancellationToken);
            // The notifier runs only after the save, so listeners see committed data.
            _notifier?.Notify(tenantId);
            return OperationResult<Guid>.Success(id);
        }
        catch (Exception ex) { return OperationResult<Guid>.Failure(ex.Message); }
    }

    public async Task<OperationResult<Guid>> CreateGroupAsync(
        string title, List<Guid> memberUserIds, Guid? userId = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            if (!TryGetCaller(userId, out var tenantId, out var user))
                return OperationResult<Guid>.Failure(SignInMessage);

            // The length limit applies to the trimmed title. An empty title and one over
            // TeamChatModel.MaxTitleLength get the same message.
            var name = title?.Trim();
            if (string.IsNullOrEmpty(name) || name.Length > TeamChatModel.MaxTitleLength)
                return OperationResult<Guid>.Failure("Enter a name for the group.");

            var members = (await _directory.GetMembersAsync(cancellationToken)).ToDictionary(m => m.Id);
            // A null list counts as empty, and the caller and duplicates are removed, so [A, A,
            // caller] becomes [A].
            var others = (memberUserIds ?? new List<Guid>()).Where(id => id != user).Distinct().ToList();
            if (others.Count == 0)
                return OperationResult<Guid>.Failure("Choose at least one member for the group.");
            // A single unknown id rejects the whole request before anything is added.
            if (others.Any(id => !members.ContainsKey(id)))
                return OperationResult<Guid>.Failure(NotMemberMessage);

            var now = DateTime.UtcNow;
            // Unlike a direct conversation, a group gets a random id, so the same title and
            // members can form several groups.
            var conversation = new ChatConversation
            {
                Id = Guid.NewGuid(),
                TenantId = tenantId,
                IsGroup = true,
                Title = name,
                CreatedByUserId = user,
                CreatedAt = now
            };
            _context.Set<ChatConversation>().Add(conversation);
            // The creator is added first. EnsureParticipantAsync finds rows added earlier in this
            // save through the local cache.
            await EnsureParticipantAsync(tenantId, conversation.Id, user, NameOf(members, user), now, cancellationToken);
            foreach (var member in others)
                await EnsureParticipantAsync(tenantId, conversation.Id, member, members[member].DisplayName, now, cancellationToken);

            await _context.SaveChangesAsync(cancellationToken);
            _notifier?.Notify(tenantId);
            return OperationResult<Guid>.Success(conversation.Id);
        }
        catch (Exception ex) { return OperationResult<Guid>.Failure(ex.Message); }
    }

    public async Task<OperationResult> AddGroupMembersAsync(
        Guid conversationId, List<Guid> memberUserIds, Guid? userId = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            if (!TryGetCaller(userId, out var tenantId, out var user))
                return OperationResult.Failure(SignInMessage);

            var conversation = await Conversations(tenantId)
                .FirstOrDefaultAsync(c => c.Id == conversationId, cancellationToken);
            // Only a current member of a group may add people. A direct conversation, a missing
            // one and a non-member all get the same not-found message.
            if (conversation is null || !conversation.IsGroup || !await IsActiveMemberAsync(tenantId, conversationId, user, cancellationToken))
                return OperationResult.Failure(NotFoundMessage);

            var members = (await _directory.GetMembersAsync(cancellationToken)).ToDictionary(m => m.Id);
            // An empty list passes, adds nobody, and still saves and notifies.
            var added = (memberUserIds ?? new List<Guid>()).Where(id => id != user).Distinct().ToList();
            if (added.Any(id => !members.ContainsKey(id)))
                return OperationResult.Failure(NotMemberMessage);

            var now = DateTime.UtcNow;
            // A current member is left as is and keeps their stored name. A former member is
            // brought back with LastReadAt set to now.
            foreach (var member in added)
                await EnsureParticipantAsync(tenantId, conversationId, member, members[member].DisplayName, now, cancellationToken);

            await _context.SaveChangesAsync(cancellationToken);
            _notifier?.Notify(tenantId);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult> LeaveGroupAsync(
        Guid conversationId, Guid? userId = null, CancellationToken cancellationToken = default)
    {
        try
        {
            if (!TryGetCaller(userId, out var tenantId, out var user))
                return OperationResult.Failure(SignInMessage);

            var conversation = await Conversations(tenantId).AsNoTracking()
                .FirstOrDefaultAsync(c => c.Id == conversationId, cancellationToken);
            // Tracked, so the LeftAt change below is saved. Only a current membership can leave,
            // and the IsGroup check means a direct conversation cannot be left.
            var membership = await Participants(tenantId)
                .FirstOrDefaultAsync(p => p.ConversationId == conversationId && p.UserId == user && p.LeftAt == null, cancellationToken);
            if (conversation is null || !conversation.IsGroup || membership is null)
                return OperationResult.Failure(NotFoundMessage);

            membership.LeftAt = DateTime.UtcNow;
            // ModifiedAt takes the same instant as LeftAt.
            membership.ModifiedAt = membership.LeftAt;
            await _context.SaveChangesAsync(cancellationToken);
            _notifier?.Notify(tenantId);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<ChatMessageDto>> SendMessageAsync(
        Guid conversationId, string text, Guid? userId = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            if (!TryGetCaller(userId, out var tenantId, out var user))
                return OperationResult<ChatMessageDto>.Failure(SignInMessage);

            // The trimmed text is what gets stored. An empty body and one over
            // TeamChatModel.MaxBodyLength both get the same reply.
            var body = text?.Trim();
            if (string.IsNullOrEmpty(body) || body.Length > TeamChatModel.MaxBodyLength)
                return OperationResult<ChatMessageDto>.Failure("Type a message first.");

            // Only a current member may post, so a former group member is refused.
            var membership = await Participants(tenantId)
                .FirstOrDefaultAsync(p => p.ConversationId == conversationId && p.UserId == user && p.LeftAt == null, cancellationToken);
            // The conversation must also exist and not be deleted; a soft-deleted conversation
            // takes no new messages even from a member.
            if (membership is null || !await Conversations(tenantId).AnyAsync(c => c.Id == conversationId, cancellationToken))
                return OperationResult<ChatMessageDto>.Failure(NotFoundMessage);

            // SentAt, CreatedAt and the sender's LastReadAt all share this one instant.
            var now = DateTime.UtcNow;
            var message = new ChatMessage
            {
                Id = Guid.NewGuid(),
                TenantId = tenantId,
                ConversationId = conversationId,
                SenderUserId = user,
                Body = body,
                SentAt = now,
                CreatedAt = now
            };
            _context.Set<ChatMessage>().Add(message);
            // Sending counts as having read the conversation up to the new message.
            membership.LastReadAt = now;
            membership.ModifiedAt = now;
            await _context.SaveChangesAsync(cancellationToken);
            _notifier?.Notify(tenantId);

            // The sender name is the one stored on the membership row, not a fresh directory
            // lookup.
            return OperationResult<ChatMessageDto>.Success(new ChatMessageDto
            {
                Id = message.Id,
                SenderUserId = user,
                SenderName = membership.DisplayName,
                Body = message.Body,
                SentAt = message.SentAt,
                IsMine = true
            });
        }
        catch (Exception ex) { return OperationResult<ChatMessageDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> MarkReadAsync(
        Guid conversationId, Guid? userId = null, CancellationToken cancellationToken = default)
    {
        try
        {
            if (!TryGetCaller(userId, out var tenantId, out var user))
                return OperationResult.Failure(SignInMessage);

            // Any membership row, current or former, may be marked read.
            var membership = await Participants(tenantId)
                .FirstOrDefaultAsync(p => p.ConversationId == conversationId && p.UserId == user, cancellationToken);
            if (membership is null)
                return OperationResult.Failure(NotFoundMessage);

            var now = DateTime.UtcNow;
            // A read time never moves backwards.
            if (membership.LastReadAt is null || membership.LastReadAt < now)
            {
                membership.LastReadAt = now;
                membership.ModifiedAt = now;
                await _context.SaveChangesAsync(cancellationToken);
                // Saving and notifying happen only when LastReadAt actually moves.
                _notifier?.Notify(tenantId);
            }
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<int>> GetUnreadCountAsync(
        Guid? userId = null, CancellationToken cancellationToken = default)
    {
        try
        {
            if (!TryGetCaller(userId, out var tenantId, out var user))
                return OperationResult<int>.Failure(SignInMessage);

            // Sums one count query per current membership, so groups the user has left add
            // nothing.
            var memberships = await Participants(tenantId).AsNoTracking()
                .Where(p => p.UserId == user && p.LeftAt == null)
                .ToListAsync(cancellationToken);
            var total = 0;
            foreach (var membership in memberships)
                total += await UnreadQuery(tenantId, membership).CountAsync(cancellationToken);
            return OperationResult<int>.Success(total);
        }
        catch (Exception ex) { return OperationResult<int>.Failure(ex.Message); }
    }

    private const string SignInMessage = "Sign in to a clinic to use team chat.";
    private const string NotFoundMessage = "Conversation not found.";
    private const string NotMemberMessage = "That user is not a member of this clinic.";

    /// <summary>The current clinic and the acting user; false when either is missing.</summary>
    private bool TryGetCaller(Guid? userId, out Guid tenantId, out Guid user)
    {
        // Guid.Empty stands for a missing clinic or user, so an explicit empty id is refused just
        // like a null.
        tenantId = _tenantAccessor.CurrentTenantId ?? Guid.Empty;
        user = userId ?? Guid.Empty;
        return tenantId != Guid.Empty && user != Guid.Empty;
    }

    /// <summary>Messages of others sent after the member last read, and before they left.</summary>
    private IQueryable<ChatMessage> UnreadQuery(Guid tenantId, ChatParticipant membership)
    {
        // The membership's fields are copied into locals, so the query captures plain values
        // rather than the entity.
        var conversationId = membership.ConversationId;
        var user = membership.UserId;
        var readAt = membership.LastReadAt;
        var leftAt = membership.LeftAt;
        // For example, read at 10:00 and still a member: others' messages at 9:59 and 10:05 and
        // the member's own at 10:06 give a count of 1. A member who never read counts every
        // message from others.
        return Messages(tenantId).Where(m => m.ConversationId == conversationId
            && m.SenderUserId != user
            && (readAt == null || m.SentAt > readAt)
            && (leftAt == null || m.SentAt <= leftAt));
    }

    /// <summary>
    /// One page of messages before the cut-off (or the newest page), returned oldest first. A
    /// member who left sees only the messages up to the leaving.
    /// </summary>
    private async Task<(List<ChatMessageDto> Messages, bool HasOlder)> PageAsync(
        Guid tenantId, Guid conversationId, ChatParticipant membership, DateTime? before,
        List<ChatParticipant> participants, Guid user, CancellationToken cancellationToken)
    {
        var leftAt = membership.LeftAt;
        // A member who left sees nothing after the leaving. A current member sees the whole
        // history, including messages sent before they joined.
        var query = Messages(tenantId).AsNoTracking()
            .Where(m => m.ConversationId == conversationId && (leftAt == null || m.SentAt <= leftAt));
        if (before is { } cutOff)
            query = query.Where(m => m.SentAt < cutOff);

        // One row beyond a page is fetched to tell whether older messages exist without a second
        // query: 51 rows sets HasOlder, and only 50 are kept.
        var page = await query
            .OrderByDescending(m => m.SentAt)
            .Take(PageSize + 1)
            .ToListAsync(cancellationToken);
        var hasOlder = page.Count > PageSize;
        // Grouping first keeps ToDictionary from throwing on a repeated user id. Departed
        // participants stay in, so their old messages keep a name, and a sender with no row gets
        // an empty one.
        var names = participants
            .GroupBy(p => p.UserId)
            .ToDictionary(g => g.Key, g => g.First().DisplayName);

        // The page was taken newest first to get the latest messages, then it is flipped so the
        // caller receives it oldest first.
        var messages = page
            .Take(PageSize)
            .OrderBy(m => m.SentAt)
            .Select(m => new ChatMessageDto
            {
                Id = m.Id,
                SenderUserId = m.SenderUserId,
                SenderName = names.GetValueOrDefault(m.SenderUserId) ?? string.Empty,
                Body = m.Body,
                SentAt = m.SentAt,
                IsMine = m.SenderUserId == user
            })
            .ToList();
        return (messages, hasOlder);
    }

    /// <summary>
    /// Adds the user's participant row, or brings back one who had left; the row id follows from
    /// the conversation and the user.
    /// </summary>
    private async Task EnsureParticipantAsync(
        Guid tenantId, Guid conversationId, Guid userId, string displayName, DateTime now,
        CancellationToken cancellationToken)
    {
        // The id follows from the conversation and the user, so one user has at most one row per
        // conversation.
        var id = ChatIds.Participant(conversationId, userId);
        // Rows added earlier in the same unsaved unit of work exist only in Local, so it is
        // searched first; otherwise the same user reached twice in one save would be added twice.
        // The database lookup uses the unfiltered set, so a soft-deleted row is found and revived
        // instead of clashing on the key.
        var existing = _context.Set<ChatParticipant>().Local.FirstOrDefault(p => p.Id == id)
            ?? await _context.Set<ChatParticipant>().FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
        if (existing is null)
        {
            // A new member starts with LastReadAt at now, so earlier messages don't count as
            // unread, though PageAsync still shows them.
            _context.Set<ChatParticipant>().Add(new ChatParticipant
            {
                Id = id,
                TenantId = tenantId,
                ConversationId = conversationId,
                UserId = userId,
                DisplayName = displayName,
                LastReadAt = now,
                CreatedAt = now
            });
            return;
        }

        // A current row is left untouched, display name included.
        if (existing.LeftAt is not null || existing.IsDeleted)
        {
            existing.LeftAt = null;
            existing.IsDeleted = false;
            // A re-added member counts as having read up to now.
            existing.LastReadAt = now;
            existing.ModifiedAt = now;
        }
    }

    /// <summary>
    /// A row with LeftAt set does not count, the same rule the send and leave checks apply.
    /// </summary>
    private Task<bool> IsActiveMemberAsync(Guid tenantId, Guid conversationId, Guid userId, CancellationToken cancellationToken) =>
        Participants(tenantId).AnyAsync(p => p.ConversationId == conversationId && p.UserId == userId && p.LeftAt == null, cancellationToken);

    /// <summary>
    /// A user missing from the directory gets an empty name.
    /// </summary>
    private static string NameOf(Dictionary<Guid, ChatUserDto> members, Guid userId) =>
        members.TryGetValue(userId, out var member) ? member.DisplayName : string.Empty;

    private static ChatConversationDto MapConversation(
        ChatConversation conversation, IEnumerable<ChatParticipant> participants, Guid user,
        ChatMessage? last, int unread)
    {
        // A direct conversation is named after the other person; a group by its title.
        var name = conversation.IsGroup
            ? conversation.Title ?? string.Empty
            : participants.FirstOrDefault(p => p.UserId != user)?.DisplayName ?? string.Empty;
        // For example, a 100-character body becomes its first 80 characters plus an ellipsis, and
        // an 80-character body is kept whole.
        var preview = last?.Body;
        if (preview is { Length: > PreviewLength })
            preview = preview[..PreviewLength] + "…";
        return new ChatConversationDto
        {
            Id = conversation.Id,
            DisplayName = name,
            IsGroup = conversation.IsGroup,
            UnreadCount = unread,
            LastMessagePreview = preview,
            LastMessageAt = last?.SentAt
        };
    }
}
