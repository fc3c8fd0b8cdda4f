/*
 * Extension on DbContext that checks, in one database query, whether a user has a verification row
 * for their current email address, ignoring case.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;

namespace ValmeRex.Services;

public static class AccountEmailVerificationQueries
{
    public const string NotVerifiedMessage = "Verify your email before you create, join or enter a clinic";

    public static Task<bool> HasVerifiedEmailAsync(
        this DbContext context,
        Guid userId,
        CancellationToken cancellationToken = default)
    {
        var verifications = context.Set<AccountEmailVerification>();
        // Query filters are ignored here; a null email, or a verification recorded only for an
        // earlier address, gives false.
        return context.Set<AppUser>()
            .IgnoreQueryFilters()
            .AnyAsync(
                u => u.Id == userId
                    && u.Email != null
                    && verifications.Any(v => v.UserId == u.Id &&
                        v.Email.ToUpper() == u.Email.ToUpper()),
                cancellationToken);
    }
}
