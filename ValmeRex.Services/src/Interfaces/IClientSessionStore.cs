/*
 * Storage for refresh tokens and web handoff grants. Refresh tokens are issued per user, tenant
 * and device, rotated, and revoked singly or by family, while a handoff grant is later redeemed
 * through a ticket string.
 */
namespace ValmeRex.Services.Interfaces;

public interface IClientSessionStore
{
    /// <summary>
    /// absoluteExpiresAt comes after cancellationToken, so a caller passing an expiry must either
    /// pass a token positionally or name the argument.
    /// </summary>
    Task<RefreshTokenGrant> IssueRefreshTokenAsync(
        Guid userId,
        Guid tenantId,
        string deviceId,
        CancellationToken cancellationToken = default,
        DateTime? absoluteExpiresAt = null);

    Task<RefreshTokenRotation> RotateRefreshTokenAsync(
        string refreshToken,
        string deviceId,
        CancellationToken cancellationToken = default);

    Task RevokeRefreshTokenAsync(
        string refreshToken,
        Guid userId,
        string reason,
        CancellationToken cancellationToken = default);

    Task RevokeFamilyAsync(
        Guid familyId,
        string reason,
        CancellationToken cancellationToken = default);

    Task<WebHandoffGrant> IssueWebHandoffAsync(
        Guid userId,
        Guid tenantId,
        string returnPath,
        CancellationToken cancellationToken = default);

    Task<WebHandoffRedemption> RedeemWebHandoffAsync(
        string ticket,
        CancellationToken cancellationToken = default);
}
