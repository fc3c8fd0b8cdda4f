using ValmeRex.Services.DTOs;

namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// User is always present; SelectedTenant may be null when no clinic is chosen.
/// </summary>
public sealed record HostSessionSnapshot(UserDto User, TenantDto? SelectedTenant);

/// <summary>Gives the UI access to the host's session: sign-in, clinic selection and sign-out.</summary>
public interface IHostSessionBridge
{
    /// <summary>
    /// A null result means there is no signed-in session; the no-op bridge always returns null.
    /// </summary>
    ValueTask<HostSessionSnapshot?> GetSessionSnapshotAsync();

    Task<LoginResponse> LoginAsync(LoginRequest request, CancellationToken cancellationToken = default);

    Task<LoginResponse> RegisterAsync(RegisterRequest request, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<TenantDto>> GetAccessibleTenantsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Implementations may throw when the host rejects the selection; the no-op bridge ignores it.
    /// </summary>
    Task SetSelectedTenantAsync(TenantDto tenant, CancellationToken cancellationToken = default);

    Task SignOutAsync(CancellationToken cancellationToken = default);

    /// <summary>Whether Google sign-in is available.</summary>
    Task<bool> IsGoogleSignInAvailableAsync(CancellationToken cancellationToken = default) => Task.FromResult(false);

    /// <summary>Begin the Google sign-in.</summary>
    Task<LoginResponse> GoogleLoginAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult(new LoginResponse { Message = "Google sign-in is not set up on this server yet" });

    /// <summary>Renews the session. No-op by default.</summary>
    Task RenewSessionAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;

    /// <summary>The URL to navigate to instead of the target, or null to keep the target.</summary>
    string? GetPendingNavigationUrl(string targetUrl) => null;
}

/// <summary>Safe no-op for hosts without a session bridge.</summary>
public sealed class NoOpHostSessionBridge : IHostSessionBridge
{
    /// <summary>
    /// Nothing here throws. Sign-in and registration report failure, the tenant list is empty, and
    /// selection and sign-out do nothing.
    /// </summary>
    public ValueTask<HostSessionSnapshot?> GetSessionSnapshotAsync() => ValueTask.FromResult<HostSessionSnapshot?>(null);

    /// <summary>
    /// Success is set to false explicitly, so callers see a failed sign-in carrying a message.
    /// </summary>
    public Task<LoginResponse> LoginAsync(LoginRequest request, CancellationToken cancellationToken = default) =>
        Task.FromResult(new LoginResponse { Success = false, Message = "Host session bridge is unavailable." });

    public Task<LoginResponse> RegisterAsync(RegisterRequest request, CancellationToken cancellationToken = default) =>
        Task.FromResult(new LoginResponse { Success = false, Message = "Host session bridge is unavailable." });

    public Task<IReadOnlyList<TenantDto>> GetAccessibleTenantsAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult<IReadOnlyList<TenantDto>>([]);

    public Task SetSelectedTenantAsync(TenantDto tenant, CancellationToken cancellationToken = default) => Task.CompletedTask;

    public Task SignOutAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
}
