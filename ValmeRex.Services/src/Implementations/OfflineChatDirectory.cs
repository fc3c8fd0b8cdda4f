/*
 * Lists chat members by taking the clinic directory's staff first, then adding people known only
 * from stored chat participant records, so names still resolve for users absent from the staff
 * list.
 */
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class OfflineChatDirectory : IChatDirectory
{
    private DbContext context;
    private ClinicChatDirectory signedIn;
    public OfflineChatDirectory(DbContext context, ClinicChatDirectory signedIn) => (this.context, this.signedIn) = (context, signedIn);

    public async Task<List<ChatUserDto>> GetMembersAsync(CancellationToken cancellationToken = default)
    {
        var users = (await signedIn.GetMembersAsync(cancellationToken)).ToDictionary(u => u.Id);

        // Sorted newest first because TryAdd keeps the first entry per user id: staff entries are
        // never overwritten, and a user's latest non-empty participant display name wins.
        var cached = await context.Set<ChatParticipant>().AsNoTracking()
            .Where(p => p.DisplayName != "")
            .OrderByDescending(p => p.CreatedAt)
            .Select(p => new { p.UserId, p.DisplayName })
            .ToListAsync(cancellationToken);

        foreach (var entry in cached)
        {
            users.TryAdd(entry.UserId, new ChatUserDto { Id = entry.UserId, DisplayName = entry.DisplayName });
        }

        return users.Values.ToList();
    }
}
