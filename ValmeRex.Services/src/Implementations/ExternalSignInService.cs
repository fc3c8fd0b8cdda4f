/*
 * Signs a user in through an external identity provider, then issues a short-lived one-time code
 * that an app redeems by proving it holds the verifier behind a stored challenge. SignInAsync
 * first looks for an existing provider/subject link. Failing that, it matches the
 * provider-confirmed email to exactly one active account, or creates a new account, marks the
 * email verified and saves a new link. IssueAppCodeAsync stores only a hash of the code together
 * with the challenge. RedeemAppCodeAsync finds that hash, spends the code, and then compares the
 * challenges, with every timestamp taken from the injected clock.
 */
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using System.Text;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// The clock is optional and falls back to the system clock, so passing a controlled TimeProvider
/// fixes every timestamp and expiry check below.
/// </summary>
public sealed class ExternalSignInService(
    ClinicDbContext context, TimeProvider? timeProvider = null) : IExternalSignInService
{
    public const string GoogleProvider = "Google";

    private readonly ClinicDbContext _context = context;
    private readonly TimeProvider _timeProvider = timeProvider ?? TimeProvider.System;
    /// <summary>
    /// The length limit is checked before the format check, so a well-formed 101-character address
    /// is still refused.
    /// </summary>
    private const int MaxSignInEmailLength = 100;

    public async Task<OperationResult<Guid>> SignInAsync(
        ExternalIdentity identity,
        CancellationToken cancellationToken = default)
    {
        // The link lookup keys on both provider and subject, so a blank value in either could
        // never identify an account.
        if (string.IsNullOrWhiteSpace(identity.Provider)
            || string.IsNullOrWhiteSpace(identity.Subject))
        {
            return OperationResult<Guid>.Failure(
                "The sign-in did not say which account it was. Try again");
        }

        // An existing link takes priority over any email matching, so the account is still reached
        // after the provider's email changes.
        var linked = await FindLinkedAsync(identity, cancellationToken);
        if (linked is not null)
        {
            return await UseLinkAsync(linked, cancellationToken);
        }

        var email = identity.Email?.Trim();
        if (!identity.EmailVerified || string.IsNullOrEmpty(email))
        {
            return OperationResult<Guid>.Failure(
                "Your Google account has no confirmed email. Sign in with your email and password");
        }

        if (email.Length > MaxSignInEmailLength
            || !new EmailAddressAttribute().IsValid(email))
        {
            return OperationResult<Guid>.Failure(
                "This email can't be used to sign in. Sign in with your email and password");
        }

        // ToUpper() is translated to the provider's own case-insensitive match,
        // so the lookup does not depend on the column's collation.
        var normalized = email.ToUpperInvariant();

        // Take(2): one account match, or more than one - AppUser.Email has no
        // unique index, so two accounts can hold the same address.
        var matches = await _context.AppUsers.IgnoreQueryFilters().AsTracking()
            .Where(u => !u.IsDeleted && u.Email != null
                        && u.Email.ToUpper() == normalized)
            .Take(2)
            .ToListAsync(cancellationToken);

        // Picking one of several matching accounts would be a guess, so the request is refused
        // instead.
        if (matches.Count > 1)
        {
            return OperationResult<Guid>.Failure(
                "More than one account uses this email. Sign in with your email and password");
        }

        var now = UtcNow;
        // SingleOrDefault cannot throw here because at most one match remains; null means no
        // account uses this email.
        var user = matches.SingleOrDefault();

        if (user is null)
        {
            // An address already taken as another account's username is refused
            // rather than inserted a second time.
            var username = email.ToLowerInvariant();

            // Soft-deleted accounts are ignored here, so their usernames do not block the new
            // account.
            if (await _context.AppUsers.IgnoreQueryFilters()
                    .AnyAsync(u => !u.IsDeleted && u.Username == username, cancellationToken))
            {
                return OperationResult<Guid>.Failure(
                    "This email is already used by another account");
            }

            // There is no password to sign in with, so a random one is generated
            // and then forgotten.
            user = new AppUser
            {
                TenantId = null,
                Username = username,
                PasswordHash = AuthService.HashPassword(
                    Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))),
                DisplayName = string.IsNullOrWhiteSpace(identity.DisplayName)
                    ? email.Split('@')[0]
                    : identity.DisplayName.Trim(),
                Email = email,
                IsActive = true
            };

            _context.AppUsers.Add(user);
        }
        else if (!user.IsActive)
        {
            // A disabled account is refused before any link or verification row is added, so
            // nothing is saved for it.
            return OperationResult<Guid>.Failure(
                "User account is disabled");
        }

        // The provider confirmed the address, so the account's email is recorded as verified,
        // unless a verified row already exists.
        if (!await AccountEmailVerificationQueries.HasVerifiedEmailAsync(
                _context, user.Id, cancellationToken))
        {
            _context.AccountEmailVerifications.Add(new AccountEmailVerification
            {
                UserId = user.Id,
                Email = user.Email,
                VerifiedAt = now
            });
        }

        // The stored provider and subject let the next sign-in take the FindLinkedAsync path,
        // skipping the email checks.
        _context.ExternalLogins.Add(new ExternalLogin
        {
            UserId = user.Id,
            Provider = identity.Provider,
            Subject = identity.Subject,
            Email = email,
            CreatedAt = now,
            LastUsedAt = now
        });

        user.LastLoginAt = now;

        try
        {
            // A single save writes the new account if there is one, the verification row, the link
            // and LastLoginAt together.
            await _context.SaveChangesAsync(cancellationToken);
        }
        catch (DbUpdateException)
        {
            // Two sign-ins setting up the same account at once: the loser's write
            // hits a unique index. Discard the pending rows and use the link the
            // other request made, if there is one.
            _context.ChangeTracker.Clear();

            // The tracker was cleared, so this lookup reads the database again. If the other
            // request made the link, that link is used; otherwise the conflict is reported as the
            // email being in use.
            linked = await FindLinkedAsync(identity, cancellationToken);

            return linked is not null
                ? await UseLinkAsync(linked, cancellationToken)
                : OperationResult<Guid>.Failure(
                    "This email is already used by another account");
        }

        return OperationResult<Guid>.Success(user.Id);
    }

    public async Task<OperationResult<string>> IssueAppCodeAsync(
        Guid userId,
        string codeChallenge,
        CancellationToken cancellationToken = default)
    {
        // The challenge is validated before anything is written, so a bad request leaves no stored
        // code.
        if (!ExternalSignInPkce.IsChallenge(codeChallenge))
        {
            return OperationResult<string>.Failure(
                "The app sent an invalid sign-in request. Update the app and try again");
        }

        var now = UtcNow;
        // Only the hash goes into the database, so the returned string is the only copy of the
        // usable code.
        var code = TenantInvitationLinks.CreateToken();

        // With the five-minute lifetime, a code created at 10:00:00 expires at 10:05:00, and from
        // that moment RedeemAppCodeAsync refuses it.
        _context.ExternalSignInCodes.Add(new ExternalSignInCode
        {
            UserId = userId,
            CodeHash = TenantInvitationLinks.HashToken(code),
            CodeChallenge = codeChallenge,
            CreatedAt = now,
            ExpiresAt = now + AppCodeLifetime
        });

        await _context.SaveChangesAsync(cancellationToken);

        return OperationResult<string>.Success(code);
    }

    public async Task<OperationResult<Guid>> RedeemAppCodeAsync(
        string code,
        string codeVerifier,
        CancellationToken cancellationToken = default)
    {
        // Every failure in this method returns the same message, so the caller cannot tell which
        // check failed.
        if (!TenantInvitationLinks.IsWellFormed(code) || string.IsNullOrEmpty(codeVerifier))
        {
            return OperationResult<Guid>.Failure(
                "The sign-in has expired. Try again");
        }

        var codeHash = TenantInvitationLinks.HashToken(code);

        // Tracked, so the UsedAt write below is what makes the code single-use.
        var stored = await _context.ExternalSignInCodes.AsTracking()
            .FirstOrDefaultAsync(c => c.CodeHash == codeHash, cancellationToken);

        // Expiry is inclusive: a code whose ExpiresAt equals the current time is already refused.
        if (stored is null || stored.UsedAt is not null || stored.ExpiresAt <= UtcNow)
        {
            return OperationResult<Guid>.Failure(
                "The sign-in has expired. Try again");
        }

        // Marked used before the challenge is checked, so a wrong verifier still
        // spends the code.
        stored.UsedAt = UtcNow;

        // A concurrent redeem of the same code that loses the save is rejected.
        try
        {
            await _context.SaveChangesAsync(cancellationToken);
        }
        catch (DbUpdateConcurrencyException)
        {
            return OperationResult<Guid>.Failure(
                "The sign-in has expired. Try again");
        }

        // The derived challenge is compared in constant time over ASCII bytes; inputs of different
        // lengths simply compare as unequal.
        return CryptographicOperations.FixedTimeEquals(
                Encoding.ASCII.GetBytes(ExternalSignInPkce.ChallengeFor(codeVerifier)),
                Encoding.ASCII.GetBytes(stored.CodeChallenge))
            ? OperationResult<Guid>.Success(stored.UserId)
            : OperationResult<Guid>.Failure(
                "The sign-in has expired. Try again");
    }

    private static readonly TimeSpan AppCodeLifetime = TimeSpan.FromMinutes(5);

    /// <summary>
    /// UtcDateTime gives a DateTime in UTC, which is the form stored in CreatedAt, ExpiresAt,
    /// UsedAt and the other timestamps.
    /// </summary>
    private DateTime UtcNow => _timeProvider.GetUtcNow().UtcDateTime;

    // Tracked, so UseLinkAsync can update the link's LastUsedAt.
    private Task<ExternalLogin?> FindLinkedAsync(
        ExternalIdentity identity, CancellationToken cancellationToken) =>
        _context.ExternalLogins.AsTracking()
            .FirstOrDefaultAsync(
                l => l.Provider == identity.Provider && l.Subject == identity.Subject,
                cancellationToken);

    /// <summary>
    /// The user is loaded with query filters ignored, but soft-deleted accounts are still excluded,
    /// and the user is tracked so LastLoginAt can be saved.
    /// </summary>
    private async Task<OperationResult<Guid>> UseLinkAsync(
        ExternalLogin link, CancellationToken cancellationToken)
    {
        var user = await _context.AppUsers.IgnoreQueryFilters().AsTracking()
            .FirstOrDefaultAsync(u => u.Id == link.UserId && !u.IsDeleted, cancellationToken);

        if (user is null)
        {
            // The link row stays in place, so each later sign-in with this identity fails here
            // too.
            return OperationResult<Guid>.Failure(
                "The account linked to this Google account no longer exists");
        }

        if (!user.IsActive)
        {
            return OperationResult<Guid>.Failure(
                "User account is disabled");
        }

        var now = UtcNow;

        link.LastUsedAt = now;
        user.LastLoginAt = now;

        // The save persists both timestamps, the link's LastUsedAt and the user's LastLoginAt.
        await _context.SaveChangesAsync(cancellationToken);

        return OperationResult<Guid>.Success(user.Id);
    }
}
