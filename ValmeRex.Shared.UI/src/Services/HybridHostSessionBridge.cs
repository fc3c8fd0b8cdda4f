/*
 * Backs the UI session bridge with a client session manager and a sync runtime. Sign-in,
 * registration, Google sign-in, clinic selection and sign-out each call the session manager first.
 * They then update the shared tenant accessor and start, stop or request sync to match the result.
 * Snapshots fall back to the cached session when none is current. The tenant context resets to the
 * default tenant whenever neither a tenant nor the user's tenant is known.
 */
using System.Net;
using ValmeRex.Data.Tenancy;
using ValmeRex.Services.DTOs;
using ValmeRex.Sync.Client.Abstractions;
using ValmeRex.Sync.Client.Session;

namespace ValmeRex.Shared.UI.Services;

/// <summary>Hybrid host: session and sync run on .NET, the UI reaches them through <see cref="IHostSessionBridge"/>.</summary>
public sealed partial class HybridHostSessionBridge : IHostSessionBridge
{
    private readonly IClientSessionManager _sessions;
    private readonly IClientSyncRuntime _syncRuntime;
    private readonly TenantAccessor _tenantAccessor;
    // Null when no external browser sign-in is available.
    private readonly IExternalBrowserSignIn? _browserSignIn;

    public HybridHostSessionBridge(IClientSessionManager sessions, IClientSyncRuntime syncRuntime, TenantAccessor tenantAccessor,
        IExternalBrowserSignIn? browserSignIn = null)
    {
        _sessions = sessions;
        _syncRuntime = syncRuntime;
        _tenantAccessor = tenantAccessor;
        _browserSignIn = browserSignIn;
    }

    public async ValueTask<HostSessionSnapshot?> GetSessionSnapshotAsync()
    {
        // Uses the in-memory session and only restores the cached one when there is none. The
        // tenant context is applied even for a null snapshot, which sets the default tenant.
        var snapshot = _sessions.Current ?? await _sessions.RestoreCachedAsync();
        ApplyTenantContext(snapshot?.User, snapshot?.Tenant);
        return snapshot == null ? null : new HostSessionSnapshot(snapshot.User, snapshot.Tenant);
    }

    public async Task<LoginResponse> LoginAsync(LoginRequest request, CancellationToken cancellationToken = default)
    {
        var response = await _sessions.LoginAsync(request, cancellationToken);
        return await AfterSignInAsync(response, cancellationToken);
    }

    public async Task<LoginResponse> RegisterAsync(RegisterRequest request, CancellationToken cancellationToken = default)
    {
        var response = await _sessions.RegisterAsync(request, cancellationToken);
        return await AfterSignInAsync(response, cancellationToken);
    }

    /// <summary>
    /// Needs both a browser sign-in component on this host and the session manager reporting the
    /// feature; &amp;&amp; skips the server check when the component is missing.
    /// </summary>
    public async Task<bool> IsGoogleSignInAvailableAsync(CancellationToken cancellationToken = default)
        => _browserSignIn is not null && await _sessions.IsGoogleSignInAvailableAsync(cancellationToken);

    public async Task<LoginResponse> GoogleLoginAsync(CancellationToken cancellationToken = default)
    {
        if (_browserSignIn is null)
        {
            // Returns a response carrying only a message rather than throwing when no browser
            // sign-in was supplied.
            return new LoginResponse { Message = "Google sign-in is not set up on this server yet" };
        }
        var response = await _sessions.GoogleLoginAsync(_browserSignIn, cancellationToken);
        return await AfterSignInAsync(response, cancellationToken);
    }

    /// <summary>
    /// Shared tail of every sign-in path. A failed response returns unchanged without touching sync
    /// or the tenant context.
    /// </summary>
    private async Task<LoginResponse> AfterSignInAsync(LoginResponse response, CancellationToken cancellationToken)
    {
        // Sync runs only once the signed-in account needs no onboarding.
        if (response is { Success: true, RequiresOnboarding: false })
        {
            ApplyTenantContext(response.User, response.Tenant);
            await _syncRuntime.StartAsync(cancellationToken);
            await _syncRuntime.RequestSyncAsync(cancellationToken);
        }
        else if (response.Success)
        {
            // Success while onboarding is still required stops sync and leaves the tenant context
            // as it was.
            await _syncRuntime.StopAsync(cancellationToken);
        }
        return response;
    }

    /// <summary>
    /// Counts HTTP errors with no status or 401, and cancellations the given token did not request,
    /// as offline; other HTTP errors and exceptions are not.
    /// </summary>
    private static bool IsOfflineFailure(Exception exception, CancellationToken cancellationToken) => exception switch
    {
        HttpRequestException { StatusCode: null or HttpStatusCode.Unauthorized } => true,
        HttpRequestException => false,
        OperationCanceledException => !cancellationToken.IsCancellationRequested,
        _ => false,
    };

    public async Task SetSelectedTenantAsync(TenantDto tenant, CancellationToken cancellationToken = default)
    {
        // Read before the selection call, so it reflects the onboarding state before the switch.
        var wasOnboarding = _sessions.Current?.RequiresOnboarding ?? false;
        var response = await _sessions.SelectTenantAsync(tenant.Id, cancellationToken);
        if (!response.Success)
        {
            // A failed selection throws and leaves both the tenant context and sync untouched.
            throw new InvalidOperationException(response.Message ?? "Tenant selection failed.");
        }
        // Falls back to the requested tenant when the response carries none.
        ApplyTenantContext(response.User, response.Tenant ?? tenant);
        if (response.RequiresOnboarding)
        {
            await _syncRuntime.StopAsync(cancellationToken);
        }
        else
        {
            // Sync is started again only when leaving onboarding, since the onboarding paths stop
            // it; otherwise a sync is just requested.
            if (wasOnboarding)
            {
                await _syncRuntime.StartAsync(cancellationToken);
            }
            await _syncRuntime.RequestSyncAsync(cancellationToken);
        }
    }

    public async Task SignOutAsync(CancellationToken cancellationToken = default)
    {
        // Sync stops first; if this throws, logout and the tenant reset are both skipped.
        await _syncRuntime.StopAsync(cancellationToken);
        try
        {
            await _sessions.LogoutAsync(cancellationToken);
        }
        finally
        {
            // Runs even when logout throws, so the accessor always returns to the default tenant.
            ApplyTenantContext(null, null);
        }
    }

    /// <summary>
    /// Picks the tenant in order: the explicit tenant, then the user's tenant id with a non-blank
    /// key, else the default tenant with key "default".
    /// </summary>
    private void ApplyTenantContext(UserDto? user, TenantDto? tenant)
    {
        if (tenant is not null)
        {
            _tenantAccessor.SetTenant(tenant.Id, tenant.Key);
            return;
        }
        if (user?.TenantId is { } tenantId && !string.IsNullOrWhiteSpace(user.TenantKey))
        {
            _tenantAccessor.SetTenant(tenantId, user.TenantKey);
            return;
        }
        _tenantAccessor.SetTenant(TenantConstants.DefaultTenantId, "default");
    }
}
