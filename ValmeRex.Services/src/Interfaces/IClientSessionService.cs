/*
 * Client sign-in flow. Login, registration, external login and onboarding tenant selection each
 * produce a LoginResponse, and so do refresh and tenant switching, while logout returns nothing.
 * Results are bare LoginResponse values rather than OperationResult.
 */
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;

public interface IClientSessionService
{
    Task<LoginResponse> LoginAsync(
        LoginRequest request,
        CancellationToken cancellationToken = default);

    Task<LoginResponse> RegisterAsync(
        RegisterRequest request,
        CancellationToken cancellationToken = default);

    Task<LoginResponse> ExternalLoginAsync(
        ExternalLoginRequest request,
        CancellationToken cancellationToken = default);

    Task<LoginResponse> SelectOnboardingTenantAsync(
        Guid userId,
        TenantSelectionRequest request,
        CancellationToken cancellationToken = default);

    Task<LoginResponse> RefreshAsync(
        RefreshSessionRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// currentFamilyId is nullable here and in LogoutAsync, so both can be called without a family
    /// id.
    /// </summary>
    Task<LoginResponse> SelectTenantAsync(
        Guid userId,
        Guid? currentFamilyId,
        TenantSelectionRequest request,
        CancellationToken cancellationToken = default);

    Task<List<TenantDto>> GetAccessibleTenantsAsync(
        Guid userId,
        CancellationToken cancellationToken = default);

    Task LogoutAsync(
        Guid userId,
        Guid? currentFamilyId,
        LogoutRequest request,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Produces a WebHandoffGrant for a user, a tenant and a return path.
    /// </summary>
    Task<WebHandoffGrant> CreateWebHandoffAsync(
        Guid userId,
        Guid tenantId,
        string returnPath,
        CancellationToken cancellationToken = default);
}
