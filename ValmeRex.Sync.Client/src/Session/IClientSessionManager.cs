using ValmeRex.Services.DTOs;
using ValmeRex.Sync.Client.Abstractions;

namespace ValmeRex.Sync.Client.Session;

/// <summary>
/// Signs the client in to the active server profile, keeps its session, and supplies the access
/// token and sync context derived from it.
/// </summary>
public interface IClientSessionManager : IClientTokenProvider, IClientSyncContextProvider
{
    ClientSessionSnapshot? Current { get; }

    /// <summary>Raised on every change of Current, including a change to null.</summary>
    event EventHandler<ClientSessionSnapshot?>? SessionChanged;

    Task<LoginResponse> LoginAsync(LoginRequest request, CancellationToken cancellationToken = default);

    Task<LoginResponse> RegisterAsync(RegisterRequest request, CancellationToken cancellationToken = default);

    Task<AccountEmailResponse> RequestPasswordResetAsync(string email, string? culture, CancellationToken cancellationToken = default);

    Task<bool> IsGoogleSignInAvailableAsync(CancellationToken cancellationToken = default);

    Task<LoginResponse> GoogleLoginAsync(IExternalBrowserSignIn browser, CancellationToken cancellationToken = default);

    Task<ClientSessionSnapshot?> RestoreCachedAsync(CancellationToken cancellationToken = default);

    Task<IReadOnlyList<TenantDto>> GetAccessibleTenantsAsync(CancellationToken cancellationToken = default);

    Task<LoginResponse> SelectTenantAsync(Guid tenantId, CancellationToken cancellationToken = default);

    Task LogoutAsync(CancellationToken cancellationToken = default);

    Task<WebHandoffTicketResponse> CreateWebHandoffAsync(string returnPath, CancellationToken cancellationToken = default);
}
