/*
 * Declares the authentication contract and the records its calls exchange. A caller signs in by
 * password for a client surface, lists the tenants open to that session user, then selects one to
 * get a tenant-scoped token tied to a session family. Refresh tokens belong to a family:
 * validation yields a RefreshTokenGrant, rotation yields a status plus a grant only when a new
 * session was issued, and revocation works per token or per user. Handoff tickets resolve to a
 * user, tenant and return path for cross-host staff entry. IClientAccessTokenIssuer turns a user,
 * tenant and family id into a bearer string with its expiry.
 */
using System.ComponentModel.DataAnnotations;
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Service for authentication operations including login, logout, and token management
/// </summary>
public interface IAuthenticationService
{
    /// <summary>
    /// Authenticates a user with email and password, returns JWT token if successful
    /// </summary>
    /// <param name="email">User email address</param>
    /// <param name="password">User password</param>
    /// <param name="clientSurface">
    /// Client surface attempting sign-in (web browser vs native mobile build).
    /// Staff accounts (Admin/Doctor/Assistant) are web-only.
    /// </param>
    /// <returns>OperationResult containing LoginResponse with AccessToken and User data</returns>
    Task<OperationResult<LoginResponse>> LoginAsync(
        string email,
        string password,
        ClientSurface clientSurface = ClientSurface.Web,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Validates if a JWT token is valid and not expired
    /// </summary>
    /// <param name="token">JWT token to validate</param>
    /// <returns>OperationResult indicating if token is valid</returns>
    Task<OperationResult<bool>> ValidateTokenAsync(string token);

    /// <summary>
    /// Logs out a user (invalidates the token on client side)
    /// </summary>
    /// <param name="userId">User ID to logout</param>
    /// <returns>OperationResult indicating success/failure</returns>
    Task<OperationResult> LogoutAsync(Guid userId);

    /// <summary>
    /// Gets user information from JWT token
    /// </summary>
    /// <param name="token">JWT token</param>
    /// <returns>OperationResult containing UserDto if token is valid</returns>
    Task<OperationResult<UserDto>> GetUserFromTokenAsync(string token);

    /// <summary>
    /// Resolves memberships for an authenticated session user (post-login tenant pick).
    /// </summary>
    Task<OperationResult<List<TenantDto>>> GetAccessibleTenantsAsync(
        Guid sessionUserId,
        ClientSurface? clientSurface = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Issues a tenant-scoped access token for the selected workspace.
    /// </summary>
    Task<OperationResult<LoginResponse>> SelectTenantAsync(
        Guid sessionUserId,
        Guid tenantId,
        string? sessionFamilyIdRaw = null,
        ClientSurface? clientSurface = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Registers a physician trial from the marketing landing.
    /// Workspace is keyed off FreeZoneDomain (collision-safe variants).
    /// Web host only enables this surface.
    /// </summary>
    Task<OperationResult<RegisterResponse>> RegisterTrialAsync(
        string doctorName,
        string gender,
        string email,
        string phone,
        string clinicName,
        string freeZoneDomain,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Patient self-registration from the patient portal landing.
    /// Mirrors <see cref="RegisterTrialAsync"/> but for a richer payload — national ID,
    /// marital status, city, medical background. The server resolves
    /// <c>TenantId</c> from the supplied <paramref name="freeZoneDomain"/> and
    /// atomically <b>reactivates</b> any existing inactive <c>Patient</c> row that
    /// matches on tenant + email + phone + national ID (soft-deleted
    /// clinic membership). Active duplicates are rejected.
    /// Web host only enables this surface.
    /// </summary>
    Task<OperationResult> RegisterPatientAsync(
        string name,
        string gender,
        string email,
        string phone,
        string nationalId,
        string city,
        string medicalBackground,
        string freeZoneDomain,
        CancellationToken cancellationToken = default);

    // ------------------------------------------------------------------
    // Session persistence
    // API mints access + refresh together; buckets differ by client.
    // ------------------------------------------------------------------

    /// <summary>Validated refresh token from <c>POST api/Account/refresh</c>, with the session family UUID.</summary>
    Task<RefreshTokenGrant?> ValidateRefreshTokenAsync(string plaintext, CancellationToken cancellationToken = default);

    /// <summary>
    /// Staff onboarding handoff. Envelopes minted at tenant create /
    /// directory invite can be redeemed from any host: web hands the caller back
    /// into the web SPA, mobile redeems to drive its first-login screen.
    /// </summary>
    Task<WebHandoffRedemption?> ValidateWebHandoffTicketAsync(
        string plaintext,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Rotates a refresh token. On success, the presented row is atomically
    /// revoked and a fresh row in the same family is issued; the returned grant
    /// carries the new plaintext that only this caller ever sees.
    /// Rotating the credential used for renewal is the server-side trigger
    /// that bumps <c>User.SecurityStamp</c>, killing every access JWT other
    /// devices currently hold. The stamp swap must share the family
    /// transaction with refresh replacement and timestamp; see
    /// <c>docs/refresh-token-rotation-stamp-bump.md</c> for the audit.
    /// </summary>
    Task<RefreshTokenRotation> RotateRefreshTokenAsync(string plaintext, CancellationToken cancellationToken = default);

    /// <summary>Revokes one refresh token by plaintext (idempotent; unknown / already revoked is a no-op).</summary>
    Task RevokeRefreshTokenAsync(string plaintext, CancellationToken cancellationToken = default);

    /// <summary>Revokes every active refresh token for the user (cross-device sign-out / sensitive account change).</summary>
    Task RevokeAllRefreshTokensForUserAsync(Guid userId, CancellationToken cancellationToken = default);
}

/// <summary>Validated refresh row (plaintext never persisted server-side).</summary>
public sealed record RefreshTokenGrant(
    string Token,
    System.Guid FamilyId,
    System.Guid UserId,
    System.Guid TenantId,
    System.DateTime ExpiresAt);

/// <summary>
/// Outcome of <see cref="IAuthenticationService.RotateRefreshTokenAsync"/> — the grant is present only
/// when a fresh session of some kind was actually issued (rotation or grace-window adoption).
/// </summary>
public sealed record RefreshTokenRotation(RefreshTokenRotationStatus Status, RefreshTokenGrant? Grant = null);

/// <summary>Staff onboarding handoff envelope (raw ticket + wall-clock expiry).</summary>
public sealed record WebHandoffGrant(string Ticket, System.DateTime ExpiresAt);

/// <summary>Claims pulled out of a redeemed handoff ticket for cross-host staff entry.</summary>
public sealed record WebHandoffRedemption(
    System.Guid UserId,
    System.Guid TenantId,
    string ReturnPath);

/// <summary>
/// Client-facing <b>access</b> bearer minted after refresh rotation or sign-in.
/// Audience and lifetime come from host Jwt client surfaces — NOT the innate staff web JWT.
/// </summary>
public interface IClientAccessTokenIssuer
{
    /// <summary>
    /// Implementers must supply this member; the returned record pairs the bearer string with its
    /// wall-clock expiry so callers need not decode the token to learn its lifetime. The
    /// sessionFamilyId is a plain Guid of the same kind RefreshTokenGrant.FamilyId carries, so a
    /// caller holding a grant can hand its family straight through. IssueOnboarding below has a
    /// default body, so a host that never overrides it still compiles and only fails at call time
    /// with NotSupportedException.
    /// </summary>
    IssuedClientAccessToken Issue(
        ValmeRex.Services.DTOs.UserDto user,
        ValmeRex.Services.DTOs.TenantDto tenant,
        System.Guid sessionFamilyId);

    /// <summary>
    /// Mint a pre-workspace token used to view invitations and accept a tenant
    /// invite. The session has no tenant claim, so the resulting principal is
    /// rejected by every tenant-scoped controller; only onboarding-restricted
    /// endpoints accept it.
    /// </summary>
    IssuedClientAccessToken IssueOnboarding(ValmeRex.Services.DTOs.UserDto user)
        => throw new System.NotSupportedException(
            "This host does not issue client onboarding tokens.");
}

/// <summary>Minted client bearer string + matching wall-clock expiry.</summary>
public sealed record IssuedClientAccessToken(string Token, System.DateTime ExpiresAt);
