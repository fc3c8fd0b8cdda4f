/*
 * Declares the asynchronous operations a client session uses to read the signed-in account,
 * request email verification with a culture, create a clinic, work with invitations and read or
 * save a clinic's setup. Every method accepts an optional cancellation token.
 */
using ValmeRex.Services.DTOs;

namespace ValmeRex.Sync.Client.Session;

/// <summary>
/// Thin client wrapper around the shared-cloud onboarding endpoints
/// (account, clinic creation, invitations).
/// </summary>
public interface IClientOnboarding
{
    Task<UserDto?> GetAccountAsync(CancellationToken cancellationToken = default);
    Task<AccountEmailResponse?> SendEmailVerificationAsync(string culture, CancellationToken cancellationToken = default);
    Task<TenantDto> CreateClinicAsync(TenantCreateDto request, CancellationToken cancellationToken = default);

    Task<List<TenantInvitationDto>?> GetInvitationsAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// The accept flag picks between accepting and declining the invitation with this id, and the
    /// result is a plain boolean.
    /// </summary>
    Task<bool> RespondToInvitationAsync(Guid id, bool accept, CancellationToken cancellationToken = default);
    Task<InvitationTokenResponse?> PreviewInvitationLinkAsync(string token, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike the preview call, the accept-by-token result is declared non-nullable.
    /// </summary>
    Task<InvitationTokenResponse> AcceptInvitationLinkAsync(string token, CancellationToken cancellationToken = default);

    Task<ClinicSetupDto?> GetClinicSetupAsync(Guid tenantId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Saving takes the tenant id plus a profile payload and returns a nullable profile.
    /// </summary>
    Task<ClinicProfileDto?> SaveClinicSetupAsync(Guid tenantId, ClinicProfileCreateUpdateDto request, CancellationToken cancellationToken = default);
}
