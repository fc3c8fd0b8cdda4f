/*
 * Issues and redeems single-use emailed links for password reset and email verification. The two
 * request methods first check that email sending and a public base URL are set up. They find the
 * account, and then IssueAsync stores only a hash of a fresh token and retires that account's
 * earlier unused tokens of the same purpose. The raw token goes into a link mailed to the
 * account's address. The two redeem methods rely on FindUsableAsync, which rehashes the token and
 * requires it to be unused, unexpired and still tied to the account's current email. They then
 * stage changes on tracked entities that TrySaveAsync commits in one save, where a concurrency
 * conflict becomes the invalid-link message.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace ValmeRex.Services.Implementations;

// Logic behind the reset-password and verify-email links.
public sealed class AccountEmailService : IAccountEmailService
{
    /// <summary>
    /// Shared by every method. IssueAsync saves straight away, while the redeem paths only stage
    /// changes here until TrySaveAsync runs.
    /// </summary>
    private readonly ClinicDbContext _context;
    private readonly IEmailSender _emailSender;
    private readonly TenantInvitationOptions _options;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<AccountEmailService> _logger;

    public const string ResetPathPrefix = "/reset-password/";
    public const string VerifyPathPrefix = "/verify-email/";

    private const string InvalidLinkMessage = "This link is invalid or has expired. Ask for a new one";
    private const string WaitMessage = "An email was sent less than a minute ago. Check your inbox, or try again in a minute";

    /// <summary>
    /// For example, a reset token created at 10:00 has ExpiresAt 11:00. FindUsableAsync rejects it
    /// from 11:00 on, because it tests ExpiresAt &lt;= now.
    /// </summary>
    private static readonly TimeSpan ResetLifetime = TimeSpan.FromHours(1);
    private static readonly TimeSpan VerificationLifetime = TimeSpan.FromDays(3);
    private static readonly TimeSpan ResendInterval = TimeSpan.FromMinutes(1);

    public AccountEmailService(
        ClinicDbContext context,
        IEmailSender emailSender,
        IOptions<TenantInvitationOptions> options,
        ILogger<AccountEmailService> logger,
        TimeProvider? timeProvider = null)
    {
        _context = context;
        _emailSender = emailSender;
        _options = options.Value;
        _logger = logger;
        // With no clock passed in, the system clock is used. Every timestamp in the class is read
        // through UtcNow from this one provider.
        _timeProvider = timeProvider ?? TimeProvider.System;
    }

    public async Task<OperationResult> RequestPasswordResetAsync(string email, string culture, CancellationToken cancellationToken = default)
    {
        var unavailable = UnavailableReason();
        if (unavailable is not null)
        {
            return OperationResult.Failure(unavailable);
        }

        // A null email becomes empty and fails here, just as whitespace-only input does.
        email = email?.Trim() ?? string.Empty;
        if (email.Length == 0)
        {
            return OperationResult.Failure("Enter a valid email address");
        }

        // This is compared against the database email upper-cased in the query, so "Ana@Site" and
        // "ANA@SITE" match.
        var normalized = email.ToUpperInvariant();
        // Take(2) and insist on exactly one: picking one of several accounts sharing an email
        // would hand a reset link to whichever account happened to match first.
        var matches = await _context.AppUsers
            .AsNoTracking()
            .IgnoreQueryFilters()
            .Where(u => !u.IsDeleted && u.IsActive && u.Email != null && u.Email.ToUpper() == normalized)
            .Take(2)
            .ToListAsync(cancellationToken);

        // With zero or two matches nothing is issued. A null token means a request under a minute
        // old, so nothing is sent either way.
        if (matches.Count == 1)
        {
            var account = matches[0];
            var token = await IssueAsync(account, AccountEmailTokenPurpose.PasswordReset, ResetLifetime, cancellationToken);
            if (token is not null)
            {
                var message = AccountEmailMessages.PasswordReset(
                    account.Email!,
                    account.DisplayName,
                    TenantInvitationLinks.PublicUrl(_options.PublicBaseUrl, ResetPathPrefix + token),
                    culture);
                var sent = await _emailSender.SendAsync(message, cancellationToken);
                // A failed send is only logged. The caller still gets Success, so the response
                // never shows whether an account exists.
                if (!sent.Valid)
                {
                    _logger.LogWarning("Password reset email for account {UserId} was not sent: {Error}", account.Id, sent.GetErrorMessage());
                }
            }
        }

        // Same answer whether the email matched an account, matched several, or nothing at all.
        return OperationResult.Success();
    }

    public async Task<OperationResult> ResetPasswordAsync(string token, string newPassword, CancellationToken cancellationToken = default)
    {
        // The length is checked before the token lookup, so a rejected password leaves the link
        // unused and retryable.
        if (string.IsNullOrEmpty(newPassword) || newPassword.Length < 6)
        {
            return OperationResult.Failure("The password must be at least 6 characters");
        }

        var (stored, user) = await FindUsableAsync(token, AccountEmailTokenPurpose.PasswordReset, cancellationToken);
        if (stored is null || user is null)
        {
            return OperationResult.Failure(InvalidLinkMessage);
        }

        // One timestamp is shared by the used token, the user changes, the revocations and the
        // audit rows.
        var now = UtcNow;
        stored.UsedAt = now;
        user.PasswordHash = AuthService.HashPassword(newPassword);
        user.FailedLoginAttempts = 0;
        user.LockoutEnd = null;
        user.ModifiedAt = now;

        user.SessionsRevokedAt = now;

        // These are tracked so the revocations below are saved by TrySaveAsync. Only unrevoked
        // tokens are loaded, so earlier revocation reasons stay as they were.
        var refreshTokens = await _context.ClientRefreshTokens
            .AsTracking()
            .Where(t => t.UserId == user.Id && t.RevokedAt == null)
            .ToListAsync(cancellationToken);
        foreach (var refreshToken in refreshTokens)
        {
            refreshToken.RevokedAt = now;
            refreshToken.RevocationReason = "Signed out after a password reset";
        }

        // FindUsableAsync has already confirmed the token's email matches the account's current
        // one, so redeeming the reset also records that address as verified.
        await MarkVerifiedAsync(user, now, cancellationToken);

        var tenantIds = await _context.UserTenants
            .IgnoreQueryFilters()
            .Where(ut => ut.UserId == user.Id && !ut.IsDeleted)
            .Select(ut => ut.MemberTenantId)
            .ToListAsync(cancellationToken);
        // For example, memberships {A, B} plus primary tenant A give Distinct() {A, B}, which
        // means one audit row per tenant and no duplicate for A.
        if (user.TenantId is { } primary)
        {
            tenantIds.Add(primary);
        }

        foreach (var tenantId in tenantIds.Distinct())
        {
            _context.Set<AuditLog>().Add(new AuditLog
            {
                TenantId = tenantId,
                UserId = user.Id,
                UserName = user.Username,
                Action = AuditAction.Update,
                EntityType = nameof(AppUser),
                EntityId = user.Id,
                Description = "Password reset from an emailed link; all sessions signed out",
                Timestamp = now
            });
        }

        // Nothing from this method reaches the database until here: the used token, password,
        // lockout reset, refresh revocations, verification and audit rows commit together.
        return await TrySaveAsync(cancellationToken);
    }

    public async Task<OperationResult> SendVerificationAsync(Guid userId, string culture, CancellationToken cancellationToken = default)
    {
        var unavailable = UnavailableReason();
        if (unavailable is not null)
        {
            return OperationResult.Failure(unavailable);
        }

        var user = await _context.AppUsers
            .AsNoTracking()
            .IgnoreQueryFilters()
            .FirstOrDefaultAsync(u => u.Id == userId && u.IsActive && !u.IsDeleted, cancellationToken);

        // Both a missing or inactive account and an account without an email get this same
        // message.
        if (user?.Email is not { Length: > 0 })
        {
            return OperationResult.Failure("Ask your clinic administrator to add an email to your account");
        }

        if (await AccountEmailVerificationQueries.HasVerifiedEmailAsync(_context, user.Id, cancellationToken))
        {
            return OperationResult.Failure("Your email is already verified");
        }

        var token = await IssueAsync(user, AccountEmailTokenPurpose.EmailVerification, VerificationLifetime, cancellationToken);
        // IssueAsync returns null only when an unused token of this purpose is under a minute old.
        if (token is null)
        {
            return OperationResult.Failure(WaitMessage);
        }

        var message = AccountEmailMessages.Verification(
            user.Email,
            user.DisplayName,
            TenantInvitationLinks.PublicUrl(_options.PublicBaseUrl, VerifyPathPrefix + token),
            culture);
        // Unlike the reset path, a send failure is returned to the caller. The token was already
        // saved by IssueAsync, so even a failed send starts the one-minute wait.
        return await _emailSender.SendAsync(message, cancellationToken);
    }

    public async Task<OperationResult> VerifyEmailAsync(string token, CancellationToken cancellationToken = default)
    {
        var (stored, user) = await FindUsableAsync(token, AccountEmailTokenPurpose.EmailVerification, cancellationToken);
        if (stored is null || user is null)
        {
            return OperationResult.Failure(InvalidLinkMessage);
        }

        var now = UtcNow;
        stored.UsedAt = now;
        await MarkVerifiedAsync(user, now, cancellationToken);
        return await TrySaveAsync(cancellationToken);
    }

    private DateTime UtcNow => _timeProvider.GetUtcNow().UtcDateTime;

    private string? UnavailableReason()
    {
        if (!_emailSender.IsConfigured)
        {
            return "Email is not set up on this server yet. Ask your clinic administrator for help";
        }

        // If the link built from "/" still starts with '/', no absolute base was applied, so
        // emailed links would be unusable.
        if (TenantInvitationLinks.PublicUrl(_options.PublicBaseUrl, "/").StartsWith('/'))
        {
            return "Set Invitations:PublicBaseUrl on the server so emailed links can open the clinic's website";
        }

        return null;
    }

    // Revokes whatever the same account asked for before, and refuses while that request is
    // less than a minute old.
    private async Task<string?> IssueAsync(AppUser user, AccountEmailTokenPurpose purpose, TimeSpan lifetime, CancellationToken cancellationToken)
    {
        // Only unused tokens are loaded, and that includes expired ones, so those get retired too.
        var now = UtcNow;

        var outstanding = await _context.AccountEmailTokens
            .AsTracking()
            .Where(t => t.UserId == user.Id && t.Purpose == purpose && t.UsedAt == null)
            .ToListAsync(cancellationToken);

        // Suppose an earlier token was made at 10:00:30. At 10:01:00 it is 30 seconds old, so this
        // returns null and nothing changes. At 10:01:30 the check passes and that token is
        // retired.
        if (outstanding.Any(t => t.CreatedAt > now - ResendInterval))
        {
            return null;
        }

        foreach (var stale in outstanding)
        {
            // Setting UsedAt makes FindUsableAsync reject the older links, so only the newest link
            // works.
            stale.UsedAt = now;
        }

        // Only the hash is persisted. The raw token leaves this method once, to be put into the
        // emailed link.
        var token = TenantInvitationLinks.CreateToken();
        _context.AccountEmailTokens.Add(new AccountEmailToken
        {
            UserId = user.Id,
            Purpose = purpose,
            TokenHash = TenantInvitationLinks.HashToken(token),
            Email = user.Email!,
            CreatedAt = now,
            ExpiresAt = now + lifetime
        });

        // Saved before returning, so the token row exists by the time the caller sends the email.
        // It also commits the retirement of the older tokens.
        await _context.SaveChangesAsync(cancellationToken);

        return token;
    }

    // The stored email gates the link: if the account's address changed after the link went
    // out, it must not still work.
    private async Task<(AccountEmailToken? Token, AppUser? User)> FindUsableAsync(string? token, AccountEmailTokenPurpose purpose, CancellationToken cancellationToken)
    {
        // Malformed input, including null, is rejected before any hashing or database query.
        if (!TenantInvitationLinks.IsWellFormed(token))
        {
            return (null, null);
        }

        var hash = TenantInvitationLinks.HashToken(token);

        // Tracked, so the caller's change to UsedAt is saved by TrySaveAsync.
        var stored = await _context.AccountEmailTokens
            .AsTracking()
            .FirstOrDefaultAsync(t => t.TokenHash == hash && t.Purpose == purpose, cancellationToken);

        // A used, expired or unknown token all give the same (null, null), so callers cannot tell
        // these cases apart.
        if (stored is null || stored.UsedAt is not null || stored.ExpiresAt <= UtcNow)
        {
            return (null, null);
        }

        var user = await _context.AppUsers
            .AsTracking()
            .IgnoreQueryFilters()
            .FirstOrDefaultAsync(u => u.Id == stored.UserId && u.IsActive && !u.IsDeleted, cancellationToken);

        // The comparison ignores surrounding whitespace and letter case. A null account email
        // fails it.
        if (user?.Email is null || !string.Equals(user.Email.Trim(), stored.Email.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            return (null, null);
        }

        return (stored, user);
    }

    private async Task MarkVerifiedAsync(AppUser user, DateTime now, CancellationToken cancellationToken)
    {
        // A verification row is added only when the query reports none yet, which avoids
        // duplicates for an already verified user.
        if (!await AccountEmailVerificationQueries.HasVerifiedEmailAsync(_context, user.Id, cancellationToken))
        {
            _context.AccountEmailVerifications.Add(new AccountEmailVerification
            {
                UserId = user.Id,
                Email = user.Email!,
                VerifiedAt = now
            });
        }
    }

    /// <summary>
    /// Commits every change staged on the shared context.
    /// </summary>
    private async Task<OperationResult> TrySaveAsync(CancellationToken cancellationToken)
    {
        try
        {
            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult.Success();
        }
        catch (DbUpdateConcurrencyException)
        {
            // A concurrency conflict during save is reported as an invalid link rather than
            // thrown. Any other exception propagates to the caller.
            return OperationResult.Failure(InvalidLinkMessage);
        }
    }
}
