/*
 * Issues, rotates and revokes refresh tokens, and issues and redeems short-lived web handoff
 * tickets, all stored through the clinic database context. Each secret is created by
 * ClientSessionSecurity, returned raw to the caller once, and stored only as its SHA-256 hash, so
 * every later lookup hashes the presented value and searches by hash. Refresh tokens form
 * families: a token issued fresh starts a new family, and each rotation adds a child that points
 * back to its parent and inherits the parent's expiry. Reusing a spent token revokes the whole
 * family unless it looks like a retry after a lost reply. Return paths for handoffs must pass the
 * local-path checks before a ticket is stored.
 */
using System.Security.Cryptography;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public static class ClientSessionSecurity
{
    public static string CreateSecret()
    {
        // 64 random bytes encode to 88 Base64 characters, two of them '=' padding; trimming the
        // padding and swapping '+' and '/' for '-' and '_' leaves an 86-character URL-safe string.
        var bytes = RandomNumberGenerator.GetBytes(64);
        return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    public static string HashSecret(string secret)
    {
        // SHA-256 yields 32 bytes, which become 64 uppercase hex characters; the same input always
        // gives the same hash, which is what lets stored rows be found by hash.
        var bytes = SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(secret));
        return Convert.ToHexString(bytes);
    }

    public static bool IsSafeLocalPath(string? path)
    {
        // Rejects blank input, anything not starting with '/', paths starting with "//" or "/\"
        // (which browsers treat as pointing at another host), any backslash, and any control
        // character.
        if (string.IsNullOrWhiteSpace(path) || path[0] != '/' ||
            (path.Length > 1 && (path[1] == '/' || path[1] == '\\')) ||
            path.Contains('\\') || path.Any(char.IsControl))
        {
            return false;
        }

        // Encoded slashes are checked only before the first '?' or '#', so "/a?next=%2Fb" passes
        // while "/a%2Fb" fails; encoded CR and LF are rejected anywhere in the string.
        var suffixIndex = path.IndexOfAny(['?', '#']);
        var pathSegment = suffixIndex < 0 ? path : path[..suffixIndex];

        return !pathSegment.Contains("%2f", StringComparison.OrdinalIgnoreCase) &&
            !pathSegment.Contains("%5c", StringComparison.OrdinalIgnoreCase) &&
            !path.Contains("%0d", StringComparison.OrdinalIgnoreCase) &&
            !path.Contains("%0a", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsAllowedHandoffBaseUri(Uri? uri)
    {
        if (uri is null || !uri.IsAbsoluteUri || !string.IsNullOrEmpty(uri.UserInfo) ||
            !string.IsNullOrEmpty(uri.Query) || !string.IsNullOrEmpty(uri.Fragment))
        {
            return false;
        }

        if (string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // Plain http is accepted only for the host "localhost"; any https host is accepted.
        return string.Equals(uri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(uri.Host, "localhost", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsAllowedLocalPath(string? path, IEnumerable<string> allowedPrefixes)
    {
        if (!IsSafeLocalPath(path))
        {
            return false;
        }

        // An empty prefix list makes Any return false, so every path is rejected.
        return allowedPrefixes.Any(prefix =>
        {
            // A blank prefix becomes "/", which matches every path that passed the checks above.
            var normalizedPrefix = string.IsNullOrWhiteSpace(prefix) ? "/" : prefix.Trim();
            if (!normalizedPrefix.StartsWith('/'))
            {
                normalizedPrefix = "/" + normalizedPrefix;
            }

            if (normalizedPrefix == "/")
            {
                return true;
            }

            // Prefix "app/" becomes "/app", which matches "/app", "/app/x" and "/app?y"
            // case-insensitively but not "/apps".
            normalizedPrefix = normalizedPrefix.TrimEnd('/');
            return string.Equals(path, normalizedPrefix, StringComparison.OrdinalIgnoreCase) ||
                path!.StartsWith(normalizedPrefix + "/", StringComparison.OrdinalIgnoreCase) ||
                path!.StartsWith(normalizedPrefix + "?", StringComparison.OrdinalIgnoreCase);
        });
    }
}

public sealed class ClientSessionStore : IClientSessionStore
{
    /// <summary>
    /// Inputs longer than this are rejected before hashing; secrets made by CreateSecret are 86
    /// characters, well under it.
    /// </summary>
    private const int MaximumEncodedSecretLength = 512;

    /// <summary>
    /// Upper bound on a token's life from the moment its family is issued; rotation copies the
    /// parent's ExpiresAt, so rotating never pushes a family past this point.
    /// </summary>
    public static readonly TimeSpan RefreshTokenLifetime = TimeSpan.FromDays(30);
    public static readonly TimeSpan WebHandoffLifetime = TimeSpan.FromSeconds(60);
    /// <summary>
    /// How long after a token is spent a second use from the same bound device is still treated as
    /// a retry rather than a replay.
    /// </summary>
    public static readonly TimeSpan LostReplyRetryWindow = TimeSpan.FromMinutes(15);

    private readonly ClinicDbContext _context;

    public ClientSessionStore(ClinicDbContext context)
    {
        _context = context;
    }

    public async Task<RefreshTokenGrant> IssueRefreshTokenAsync(
        Guid userId,
        Guid tenantId,
        string? deviceId,
        CancellationToken cancellationToken = default,
        DateTime? absoluteExpiresAt = null)
    {
        var now = DateTime.UtcNow;
        // A new Guid starts a fresh family, and no previous token is linked.
        return await CreateRefreshTokenAsync(userId, tenantId, Guid.NewGuid(), previousTokenId: null, deviceId, now, cancellationToken, absoluteExpiresAt);
    }

    public async Task<RefreshTokenRotation> RotateRefreshTokenAsync(
        string refreshToken,
        string? deviceId,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(refreshToken) || refreshToken.Length > MaximumEncodedSecretLength)
        {
            return new RefreshTokenRotation(RefreshTokenRotationStatus.Invalid, null);
        }

        var tokenHash = ClientSessionSecurity.HashSecret(refreshToken);
        var now = DateTime.UtcNow;
        var current = await _context.ClientRefreshTokens
            .SingleOrDefaultAsync(token => token.TokenHash == tokenHash, cancellationToken);

        if (current is null)
        {
            return new RefreshTokenRotation(RefreshTokenRotationStatus.Invalid, null);
        }

        // A spent or revoked token is normally a replay, but if the lost-reply checks find a live
        // child, that child is revoked and rotation continues from this token as if the first
        // reply never arrived. After a family revocation no live child remains, so the call ends
        // on the replay branch.
        if (current.ConsumedAt is not null || current.RevokedAt is not null)
        {
            var replacement = await FindUnclaimedReplacementAsync(current, deviceId, now, cancellationToken);

            if (replacement is null)
            {
                await RevokeFamilyCoreAsync(current.FamilyId, "Refresh token replay detected", now, cancellationToken);
                return new RefreshTokenRotation(RefreshTokenRotationStatus.ReplayDetected, null);
            }

            replacement.RevokedAt = now;
            replacement.RevocationReason = "Reply lost; replaced by a retry";
        }

        // Expiry is checked after the replay branch, so an expired token that was already spent
        // still triggers family revocation when no replacement qualifies.
        if (current.ExpiresAt <= now)
        {
            current.RevokedAt = now;
            current.RevocationReason = "Expired";
            await _context.SaveChangesAsync(cancellationToken);
            return new RefreshTokenRotation(RefreshTokenRotationStatus.Expired, null);
        }

        // A device mismatch returns without saving anything and revokes nothing.
        if (!DeviceMatches(current.DeviceId, deviceId))
        {
            return new RefreshTokenRotation(RefreshTokenRotationStatus.DeviceMismatch, null);
        }

        var rawToken = ClientSessionSecurity.CreateSecret();
        // The child keeps the stored, already normalized device ID and the parent's ExpiresAt
        // rather than the caller's device value or a new lifetime.
        var newToken = new ClientRefreshToken
        {
            FamilyId = current.FamilyId,
            UserId = current.UserId,
            TenantId = current.TenantId,
            TokenHash = ClientSessionSecurity.HashSecret(rawToken),
            DeviceId = current.DeviceId,
            CreatedAt = now,
            LastValidatedAt = now,
            ExpiresAt = current.ExpiresAt,
            PreviousTokenId = current.Id
        };

        // On a retry ConsumedAt keeps its first value, so the retry window is still measured from
        // the first use.
        current.ConsumedAt ??= now;
        current.LastValidatedAt = now;
        current.ReplacedByTokenId = newToken.Id;
        _context.ClientRefreshTokens.Add(newToken);

        try
        {
            await _context.SaveChangesAsync(cancellationToken);
        }
        catch (DbUpdateConcurrencyException)
        {
            // Clearing the tracker drops the unsaved child and the edits to this token, so the
            // untracked re-read reflects the database and the family revocation saves only its own
            // changes.
            _context.ChangeTracker.Clear();
            var concurrentHolder = await _context.ClientRefreshTokens.AsNoTracking()
                .SingleOrDefaultAsync(token => token.TokenHash == tokenHash, cancellationToken);

            if (concurrentHolder is not null)
            {
                await RevokeFamilyCoreAsync(
                    concurrentHolder.FamilyId,
                    "Concurrent refresh token replay detected",
                    DateTime.UtcNow,
                    cancellationToken);
            }

            // Replay is reported whether or not the token row could be re-read.
            return new RefreshTokenRotation(RefreshTokenRotationStatus.ReplayDetected, null);
        }

        var grant = new RefreshTokenGrant(
            rawToken,
            newToken.FamilyId,
            newToken.UserId,
            newToken.TenantId,
            newToken.ExpiresAt);

        return new RefreshTokenRotation(RefreshTokenRotationStatus.Success, grant);
    }

    public async Task RevokeRefreshTokenAsync(
        string refreshToken,
        Guid userId,
        string? reason,
        CancellationToken cancellationToken = default)
    {
        // Malformed input, an unknown token, or a token owned by another user all return silently,
        // so the caller cannot tell these cases apart from success.
        if (string.IsNullOrWhiteSpace(refreshToken) || refreshToken.Length > MaximumEncodedSecretLength)
        {
            return;
        }

        var tokenHash = ClientSessionSecurity.HashSecret(refreshToken);
        var stored = await _context.ClientRefreshTokens
            .SingleOrDefaultAsync(item => item.TokenHash == tokenHash, cancellationToken);

        if (stored is not null && stored.UserId == userId)
        {
            // The whole family is revoked, not only the presented token.
            await RevokeFamilyAsync(stored.FamilyId, reason, cancellationToken);
        }
    }

    public async Task RevokeFamilyAsync(
        Guid familyId,
        string? reason,
        CancellationToken cancellationToken = default)
    {
        await RevokeFamilyCoreAsync(familyId, reason, DateTime.UtcNow, cancellationToken);
    }

    public async Task<WebHandoffGrant> IssueWebHandoffAsync(
        Guid userId,
        Guid tenantId,
        string returnPath,
        CancellationToken cancellationToken = default)
    {
        // The path is checked before anything is added, so a rejected path leaves nothing pending
        // in the context.
        if (!ClientSessionSecurity.IsSafeLocalPath(returnPath))
        {
            throw new ArgumentException("The return path must be a local application path.", nameof(returnPath));
        }

        var now = DateTime.UtcNow;
        var rawTicket = ClientSessionSecurity.CreateSecret();
        _context.WebHandoffTickets.Add(new WebHandoffTicket
        {
            UserId = userId,
            TenantId = tenantId,
            TicketHash = ClientSessionSecurity.HashSecret(rawTicket),
            ReturnPath = returnPath,
            CreatedAt = now,
            ExpiresAt = now.Add(WebHandoffLifetime)
        });

        await _context.SaveChangesAsync(cancellationToken);
        // The expiry returned is computed from the same timestamp as the stored one, 60 seconds
        // after issue.
        return new WebHandoffGrant(rawTicket, now.Add(WebHandoffLifetime));
    }

    public async Task<WebHandoffRedemption?> RedeemWebHandoffAsync(
        string ticket,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(ticket) || ticket.Length > MaximumEncodedSecretLength)
        {
            return null;
        }

        var ticketHash = ClientSessionSecurity.HashSecret(ticket);
        var now = DateTime.UtcNow;
        var stored = await _context.WebHandoffTickets
            .SingleOrDefaultAsync(item => item.TicketHash == ticketHash, cancellationToken);

        // Unknown, already redeemed and expired tickets all give null; a ticket is rejected at the
        // exact moment it expires.
        if (stored is null || stored.RedeemedAt is not null || stored.ExpiresAt <= now)
        {
            return null;
        }

        // Setting RedeemedAt makes the ticket single-use once saved.
        stored.RedeemedAt = now;

        try
        {
            await _context.SaveChangesAsync(cancellationToken);
        }
        catch (DbUpdateConcurrencyException)
        {
            // On a concurrency conflict the tracker is cleared so the failed edit is not saved
            // again later through this context.
            _context.ChangeTracker.Clear();
            return null;
        }

        return new WebHandoffRedemption(stored.UserId, stored.TenantId, stored.ReturnPath);
    }

    private async Task<ClientRefreshToken?> FindUnclaimedReplacementAsync(
        ClientRefreshToken spent,
        string? deviceId,
        DateTime now,
        CancellationToken cancellationToken)
    {
        // A lost reply is only assumed when the spent token was closed out within
        // the retry window and the caller matches the device bound to it.
        var consumedAt = spent.ConsumedAt ?? spent.RevokedAt;

        if (consumedAt is null ||
            now - consumedAt.Value > LostReplyRetryWindow ||
            spent.DeviceId is null ||
            !DeviceMatches(spent.DeviceId, deviceId))
        {
            return null;
        }

        // Only a child that is neither consumed nor revoked qualifies; the retry path revokes the
        // previous child before adding a new one, so each parent keeps at most one live child.
        return await _context.ClientRefreshTokens.SingleOrDefaultAsync(
            token => token.PreviousTokenId == spent.Id &&
                token.ConsumedAt == null &&
                token.RevokedAt == null,
            cancellationToken);
    }

    private async Task<RefreshTokenGrant> CreateRefreshTokenAsync(
        Guid userId,
        Guid tenantId,
        Guid familyId,
        Guid? previousTokenId,
        string? deviceId,
        DateTime now,
        CancellationToken cancellationToken,
        DateTime? absoluteExpiresAt = null)
    {
        var rawToken = ClientSessionSecurity.CreateSecret();
        // The earlier of the absolute deadline and now plus 30 days wins: a deadline 7 days away
        // is used, one 45 days away is ignored.
        var slidingExpiry = now.Add(RefreshTokenLifetime);
        var expiresAt = absoluteExpiresAt is { } absolute && absolute < slidingExpiry
            ? absolute
            : slidingExpiry;

        // Only reachable through an absolute deadline at or before now; it throws before anything
        // is added to the context.
        if (expiresAt <= now)
        {
            throw new InvalidOperationException("A refresh token cannot be issued with an expired absolute deadline.");
        }

        _context.ClientRefreshTokens.Add(new ClientRefreshToken
        {
            FamilyId = familyId,
            UserId = userId,
            TenantId = tenantId,
            TokenHash = ClientSessionSecurity.HashSecret(rawToken),
            DeviceId = NormalizeDeviceId(deviceId),
            CreatedAt = now,
            LastValidatedAt = now,
            ExpiresAt = expiresAt,
            PreviousTokenId = previousTokenId
        });

        await _context.SaveChangesAsync(cancellationToken);
        return new RefreshTokenGrant(rawToken, familyId, userId, tenantId, expiresAt);
    }

    private async Task RevokeFamilyCoreAsync(
        Guid familyId,
        string? reason,
        DateTime now,
        CancellationToken cancellationToken)
    {
        // Only unrevoked tokens are loaded, so tokens already revoked keep their original time and
        // reason, while consumed tokens that were never revoked are revoked now.
        var tokens = await _context.ClientRefreshTokens
            .Where(token => token.FamilyId == familyId && token.RevokedAt == null)
            .ToListAsync(cancellationToken);

        foreach (var token in tokens)
        {
            token.RevokedAt = now;
            // Reasons longer than 200 characters are cut to their first 200.
            token.RevocationReason = reason is null || reason.Length <= 200 ? reason : reason[..200];
        }

        await _context.SaveChangesAsync(cancellationToken);
    }

    private static bool DeviceMatches(string? expected, string? actual)
    {
        // A token stored without a device binding accepts any caller device, including none.
        if (expected is null)
        {
            return true;
        }

        // The caller's value is normalized before an ordinal, case-sensitive comparison, so " abc
        // " matches a stored "abc".
        return string.Equals(expected, NormalizeDeviceId(actual), StringComparison.Ordinal);
    }

    private static string? NormalizeDeviceId(string? deviceId)
    {
        // Blank device IDs are stored as null, which removes device binding for that family.
        if (string.IsNullOrWhiteSpace(deviceId))
        {
            return null;
        }

        var normalized = deviceId.Trim();
        // IDs longer than 200 characters are cut, so two IDs sharing their first 200 characters
        // compare equal.
        return normalized.Length <= 200 ? normalized : normalized[..200];
    }
}
