/*
 * Keeps a client's session with the active server profile. Credential, external sign-in, refresh
 * and tenant-selection calls go to the profile's api/client-session routes. AcceptSessionAsync
 * turns each successful LoginResponse into either a full session or a setup-only onboarding
 * session. A full session keeps its refresh token and snapshot in secure storage and its access
 * token in memory, while an onboarding session is held only in memory. Authenticated calls get
 * their token from GetAccessTokenAsync, which reuses it or refreshes it one caller at a time, and
 * they retry once after a 401. Current is shared under a lock, and each change raises
 * SessionChanged and arms a one-shot timer that clears the session at its offline deadline.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Sync.Client.Abstractions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace ValmeRex.Sync.Client.Session;

/// <summary>Manages web/client-session authentication and its encrypted offline identity cache.</summary>
public sealed class ClientSessionManager : IClientSessionManager, IClientTokenProvider, IClientSyncContextProvider, IClientOnboarding, IDisposable
{
    /// <summary>
    /// Every request this class sends uses the factory client with this name; it is public so the
    /// same name can be used wherever that named client is configured.
    /// </summary>
    public const string HttpClientName = "ValmeRex.Client.Session";

    /// <summary>
    /// Secure-store key for the device ID; unlike the refresh and cache keys it is not derived from
    /// a profile, so one generated ID is shared by all server profiles.
    /// </summary>
    private const string DeviceIdKey = "valmerex.client.device-id.v1";
    /// <summary>
    /// Web defaults (camelCase names, case-insensitive reads) apply both to HTTP bodies and to the
    /// snapshot cached in secure storage, so the two formats stay consistent.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly IHttpClientFactory _httpClientFactory;

    private readonly IServerProfileStore _profiles;
    private readonly ISecureClientStore _secureStore;
    private readonly ClientSyncOptions _options;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<ClientSessionManager> _logger;
    /// <summary>
    /// Lets one refresh or tenant switch run at a time; GetAccessTokenAsync and
    /// TrySelectTenantWithCurrentTokensAsync hold it while they read and rotate the stored refresh
    /// token. It is not reentrant, so code holding it must not call GetAccessTokenAsync.
    /// </summary>
    private readonly SemaphoreSlim _refreshGate = new(1, 1);
    /// <summary>
    /// Guards _current, _offlineExpiryTimer and _disposed; SessionChanged is always raised after
    /// this lock has been released.
    /// </summary>
    private readonly object _sessionStateGate = new();
    /// <summary>
    /// Full-session access token, kept only in memory and used only while _memoryProfileId equals
    /// the active profile's ID.
    /// </summary>
    private string? _accessToken;
    /// <summary>
    /// Setup-only token from an onboarding response; it is never written to secure storage, so an
    /// onboarding session does not survive a restart.
    /// </summary>
    private string? _onboardingToken;
    /// <summary>
    /// Expiry of _accessToken, or default when no token is held; a token is reused only while this
    /// is more than one minute away.
    /// </summary>
    private DateTimeOffset _accessTokenExpiresAt;
    /// <summary>
    /// Profile the in-memory tokens belong to; after the active profile changes, the old tokens are
    /// ignored and a refresh is done from the new profile's stored refresh token.
    /// </summary>
    private string? _memoryProfileId;
    /// <summary>
    /// Snapshot behind Current; it is replaced only by SetCurrent or ExpireCachedSession.
    /// </summary>
    private ClientSessionSnapshot? _current;
    /// <summary>
    /// One-shot timer armed by SetCurrent for the current snapshot's offline deadline; null when no
    /// snapshot is held.
    /// </summary>
    private ITimer? _offlineExpiryTimer;
    /// <summary>
    /// Set once under _sessionStateGate so a second Dispose call does nothing.
    /// </summary>
    private bool _disposed;

    public ClientSessionManager(
        IHttpClientFactory httpClientFactory,
        IServerProfileStore profiles,
        ISecureClientStore secureStore,
        IOptions<ClientSyncOptions> options,
        TimeProvider timeProvider,
        ILogger<ClientSessionManager> logger)
    {
        _httpClientFactory = httpClientFactory;
        _profiles = profiles;
        _secureStore = secureStore;
        // Options are read once here, but GetProfileAsync still calls Validate on them before each
        // operation.
        _options = options.Value;
        _timeProvider = timeProvider;
        _logger = logger;
    }

    /// <summary>Gets the most recently cached trusted session snapshot.</summary>
    public ClientSessionSnapshot? Current
    {
        // Read under the same lock as SetCurrent and ExpireCachedSession; methods that read
        // Current several times may see different values between reads if the expiry timer fires
        // in between.
        get { lock (_sessionStateGate) return _current; }
    }
    /// <summary>
    /// Raised with the new snapshot, or with null on sign-out or expiry; it may run on the timer's
    /// thread.
    /// </summary>
    public event EventHandler<ClientSessionSnapshot?>? SessionChanged;

    /// <summary>
    /// Stamps the persistent device ID onto the request and posts it. The session is stored only
    /// when Success is true, so a rejected login returns the server's message without touching the
    /// current session.
    /// </summary>
    public async Task<LoginResponse> LoginAsync(LoginRequest request, CancellationToken cancellationToken = default)
    {
        request.DeviceId = await GetDeviceIdAsync(cancellationToken).ConfigureAwait(false);
        var response = await PostCredentialsAsync("login", request, cancellationToken).ConfigureAwait(false);
        if (response.Success)
            await AcceptSessionAsync(response, cancellationToken).ConfigureAwait(false);
        return response;
    }

    /// <summary>Creates a new account, then accepts the same server onboarding session.</summary>
    public async Task<LoginResponse> RegisterAsync(RegisterRequest request, CancellationToken cancellationToken = default)
    {
        // Same flow as LoginAsync; whether the result becomes a full or an onboarding session is
        // decided by response.RequiresOnboarding inside AcceptSessionAsync.
        request.DeviceId = await GetDeviceIdAsync(cancellationToken).ConfigureAwait(false);
        var response = await PostCredentialsAsync("register", request, cancellationToken).ConfigureAwait(false);
        if (response.Success)
            await AcceptSessionAsync(response, cancellationToken).ConfigureAwait(false);
        return response;
    }

    /// <summary>Begins anonymous account recovery, using the UI language for the email.</summary>
    public Task<AccountEmailResponse> RequestPasswordResetAsync(
        string email,
        string? culture,
        CancellationToken cancellationToken = default) =>
        PostAnonymousAsync<PasswordResetRequest, AccountEmailResponse>(
            "password-reset",
            new() { Email = email, Culture = culture },
            cancellationToken);

    /// <summary>
    /// Returns false instead of throwing for any failure except cancellation, including a missing
    /// profile, an unreachable server, a non-success status or an unreadable body.
    /// </summary>
    public async Task<bool> IsGoogleSignInAvailableAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var profile = await GetProfileAsync(cancellationToken).ConfigureAwait(false);
            // Sent without a token, because the available sign-in options are needed before anyone
            // is signed in.
            using var request = CreateRequest(
                profile, HttpMethod.Get, "sign-in-options", null, accessToken: null);
            using var response = await _httpClientFactory.CreateClient(HttpClientName)
                .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
                .ConfigureAwait(false);
            // A non-success status short-circuits to false without reading the body.
            return response.IsSuccessStatusCode &&
                   (await ReadAsync<SignInOptionsResponse>(response, cancellationToken).ConfigureAwait(false))
                   .Google;
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so that a caller's cancel is not reported as the option
            // being unavailable.
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not determine whether Google sign-in is available");
            return false;
        }
    }

    /// <summary>
    /// Runs a browser sign-in. The browser helper supplies its redirect URI, a page on the
    /// profile's trusted web root is opened, and the callback's query values come back as a
    /// dictionary. The returned code plus the locally kept verifier are then exchanged at
    /// external-login.
    /// </summary>
    public async Task<LoginResponse> GoogleLoginAsync(
        IExternalBrowserSignIn browser,
        CancellationToken cancellationToken = default)
    {
        var profile = await GetProfileAsync(cancellationToken).ConfigureAwait(false);
        // Following PKCE, the verifier stays local: only its challenge goes into the browser URL,
        // and the verifier itself is sent later alongside the authorization code.
        string verifier = ExternalSignInPkce.CreateVerifier();
        // A second random value from the same generator serves as the state, which the callback
        // must echo back exactly.
        string state = ExternalSignInPkce.CreateVerifier();
        // Adds a trailing slash when it is missing; a web root ending in /app would otherwise
        // resolve the relative path to /auth/google/app instead of /app/auth/google/app.
        var trustedWebRoot = profile.TrustedWebBaseUri.AbsoluteUri.EndsWith('/')
            ? profile.TrustedWebBaseUri
            : new Uri(profile.TrustedWebBaseUri.AbsoluteUri + "/");
        // The helper calls this factory with its own redirect URI, which is escaped so its query
        // characters stay inside the redirect_uri parameter; a null result means the user
        // cancelled.
        var callback = await browser.AuthenticateAsync(
            redirectUri => new Uri(trustedWebRoot,
                $"auth/google/app?redirect_uri={Uri.EscapeDataString(redirectUri.OriginalString)}" +
                $"&code_challenge={ExternalSignInPkce.ChallengeFor(verifier)}&state={state}"),
            cancellationToken).ConfigureAwait(false);

        if (callback is null)
            return new LoginResponse { Message = "Google sign-in was cancelled" };
        // Checked before the error branch, so an error callback with a missing or different state
        // also gets only the generic message.
        if (!callback.TryGetValue("state", out var returnedState) || returnedState != state)
        {
            return new LoginResponse { Message = "Google sign-in didn't finish. Try again" };
        }
        // Only error values that ExternalSignInMessages recognises are passed through as the
        // message; any other callback text is replaced by the generic message.
        if (callback.TryGetValue("error", out var error))
        {
            return new LoginResponse
            {
                Message = ExternalSignInMessages.IsKnown(error)
                    ? error
                    : "Google sign-in didn't finish. Try again",
            };
        }

        // A callback with the right state but neither an error nor a non-empty code is treated as
        // unfinished.
        if (!callback.TryGetValue("code", out var authorizationCode) || string.IsNullOrEmpty(authorizationCode))
        {
            return new LoginResponse { Message = "Google sign-in didn't finish. Try again" };
        }

        var request = new ExternalLoginRequest
        {
            Code = authorizationCode,
            CodeVerifier = verifier,
            DeviceId = await GetDeviceIdAsync(cancellationToken).ConfigureAwait(false),
        };
        // Uses the same path as password login, so a 400 or 401 with a server message is returned
        // rather than thrown.
        var response = await PostCredentialsAsync("external-login", request, cancellationToken).ConfigureAwait(false);
        if (response.Success)
            await AcceptSessionAsync(response, cancellationToken).ConfigureAwait(false);
        return response;
    }

    /// <summary>Loads a non-secret cache for immediate shell display; every server call revalidates it.</summary>
    public async Task<ClientSessionSnapshot?> RestoreCachedAsync(CancellationToken cancellationToken = default)
    {
        // Reads only the active profile's cache; other profiles' snapshots live under different
        // hashed keys.
        var profile = await GetProfileAsync(cancellationToken).ConfigureAwait(false);
        var json = await _secureStore.GetAsync(CacheKey(profile.Id), cancellationToken).ConfigureAwait(false);
        // An empty or missing entry returns null without clearing anything.
        if (string.IsNullOrWhiteSpace(json)) return null;

        try
        {
            ClientSessionSnapshot? snapshot = JsonSerializer.Deserialize<ClientSessionSnapshot>(json, JsonOptions);
            // The snapshot and the stored refresh token are removed when the snapshot is null,
            // names another profile, or fails IsUsableOffline at the current time, so a stale
            // cache never becomes Current.
            if (snapshot is null || !string.Equals(snapshot.ServerProfileId, profile.Id, StringComparison.Ordinal) ||
                !snapshot.IsUsableOffline(_timeProvider.GetUtcNow(), _options.OfflineSessionLifetime))
            {
                await ClearProfileSessionAsync(profile.Id, cancellationToken).ConfigureAwait(false);
                return null;
            }
            // SetCurrent arms the expiry timer for this snapshot and raises SessionChanged.
            SetCurrent(snapshot);
            return snapshot;
        }
        catch (JsonException ex)
        {
            // Corrupt JSON is logged and removed like an expired snapshot; other exceptions, such
            // as from the store, propagate to the caller.
            _logger.LogWarning(ex, "The cached client session is invalid and will be discarded");
            await ClearProfileSessionAsync(profile.Id, cancellationToken).ConfigureAwait(false);
            return null;
        }
    }

    /// <summary>
    /// The route and token depend on Current at call time: an onboarding session sends the setup
    /// token to onboarding/tenants, otherwise the full access token goes to tenants.
    /// </summary>
    public Task<IReadOnlyList<TenantDto>> GetAccessibleTenantsAsync(CancellationToken cancellationToken = default) =>
        Current?.RequiresOnboarding == true
            ? SendOnboardingAsync<IReadOnlyList<TenantDto>>(HttpMethod.Get, "tenants", null, cancellationToken)
            : SendAuthenticatedAsync<IReadOnlyList<TenantDto>>(HttpMethod.Get, "tenants", null, cancellationToken);

    /// <summary>
    /// Switches tenants. An onboarding session does it in one call with the setup token. Otherwise
    /// the in-memory access token and the stored refresh token are sent under the refresh gate, and
    /// a 401 leads to one forced refresh and one retry before the session counts as expired.
    /// </summary>
    public async Task<LoginResponse> SelectTenantAsync(Guid tenantId, CancellationToken cancellationToken = default)
    {
        // Guid.Empty is rejected before any storage or network call.
        if (tenantId == Guid.Empty)
            throw new ArgumentException("A tenant ID is required.", nameof(tenantId));
        if (Current?.RequiresOnboarding == true)
        {
            var onboardingResponse = await SendOnboardingAsync<LoginResponse>(
                    HttpMethod.Post,
                    "select-tenant",
                    new TenantSelectionRequest
                    {
                        TenantId = tenantId,
                        DeviceId = await GetDeviceIdAsync(cancellationToken),
                    },
                    cancellationToken)
                .ConfigureAwait(false);
            // AcceptSessionAsync decides from the response whether the result is another
            // onboarding session or a full one.
            if (onboardingResponse.Success)
                await AcceptSessionAsync(onboardingResponse, cancellationToken).ConfigureAwait(false);
            return onboardingResponse;
        }

        var profile = await GetProfileAsync(cancellationToken).ConfigureAwait(false);
        var deviceId = await GetDeviceIdAsync(cancellationToken).ConfigureAwait(false);

        // The current access/refresh tokens are always revalidated by the server.
        if (await GetAccessTokenAsync(forceRefresh: false, cancellationToken).ConfigureAwait(false) is null)
            throw new ClientSessionHttpException("An online authenticated session is required.", HttpStatusCode.Unauthorized);

        // Null here means no matching in-memory token or a 401 from the server; any other failure
        // status throws from ReadAsync.
        var response = await TrySelectTenantWithCurrentTokensAsync(
            profile,
            tenantId,
            deviceId,
            cancellationToken).ConfigureAwait(false);
        if (response is null)
        {
            // forceRefresh skips the reuse check and rotates the refresh token; null means the
            // refresh token was missing or rejected.
            if (await GetAccessTokenAsync(forceRefresh: true, cancellationToken).ConfigureAwait(false) is null)
            {
                throw new ClientSessionHttpException("The client session has expired.", HttpStatusCode.Unauthorized);
            }

            response = await TrySelectTenantWithCurrentTokensAsync(
                profile,
                tenantId,
                deviceId,
                cancellationToken).ConfigureAwait(false);
            // A second 401 after a fresh token is not retried again.
            if (response is null)
            {
                throw new ClientSessionHttpException("The client session has expired.", HttpStatusCode.Unauthorized);
            }
        }
        return response;
    }

    /// <summary>
    /// Local state is cleared in every case; a server request is attempted only for a full session.
    /// </summary>
    public async Task LogoutAsync(CancellationToken cancellationToken = default)
    {
        var profile = await GetProfileAsync(cancellationToken).ConfigureAwait(false);
        // An onboarding session holds no refresh token to revoke, so it is cleared locally without
        // any request.
        if (Current?.RequiresOnboarding == true)
        {
            await ClearProfileSessionAsync(profile.Id, cancellationToken).ConfigureAwait(false);
            return;
        }
        try
        {
            // Any refresh happens before the stored refresh token is read, so logout sends the current one.
            await GetAccessTokenAsync(false, cancellationToken).ConfigureAwait(false);
            var refreshToken = await _secureStore.GetAsync(RefreshKey(profile.Id), cancellationToken).ConfigureAwait(false);
            // Returns silently when no access token is available and ignores a 401, so an already
            // expired session still signs out without an error.
            await SendAuthenticatedNoContentAsync(
                    HttpMethod.Post,
                    "logout",
                    new LogoutRequest { RefreshToken = refreshToken },
                    cancellationToken)
                .ConfigureAwait(false);
        }
        finally
        {
            // Sign-out always means local sign-out, even if the server is unavailable.
            await ClearProfileSessionAsync(profile.Id, CancellationToken.None).ConfigureAwait(false);
        }
    }

    /// <summary>Creates a short-lived browser handoff ticket from the shared server-owned session.</summary>
    public Task<WebHandoffTicketResponse> CreateWebHandoffAsync(
        string returnPath,
        CancellationToken cancellationToken = default)
    {
        // Validation runs before any token lookup or request, so an unsafe path throws
        // ArgumentException without network activity.
        ValidateLocalReturnPath(returnPath);

        return SendAuthenticatedAsync<WebHandoffTicketResponse>(
            HttpMethod.Post,
            "handoff",
            new WebHandoffTicketRequest { ReturnPath = returnPath },
            cancellationToken);
    }

    /// <summary>
    /// Returns a usable access token or null. A cached token is reused when it belongs to the
    /// active profile and expires more than a minute from now; otherwise the stored refresh token
    /// is exchanged at the refresh route.
    /// </summary>
    public async Task<string?> GetAccessTokenAsync(bool forceRefresh = false, CancellationToken cancellationToken = default)
    {
        var profile = await GetProfileAsync(cancellationToken).ConfigureAwait(false);
        // Onboarding sessions never hand out an access token, so SendAuthenticatedAsync callers
        // throw rather than send the setup token as a bearer token.
        if (Current?.RequiresOnboarding == true) return null;
        var now = _timeProvider.GetUtcNow();
        // Fast path without the gate: a token expiring 50 seconds from now fails the check and is
        // refreshed, while one expiring 90 seconds out is returned.
        if (!forceRefresh && string.Equals(_memoryProfileId, profile.Id, StringComparison.Ordinal) &&
            !string.IsNullOrWhiteSpace(_accessToken) && _accessTokenExpiresAt > now.AddMinutes(1)) return _accessToken;

        // Only one caller refreshes at a time, so concurrent callers do not each send the same
        // refresh token.
        await _refreshGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Checked again after waiting: unless forceRefresh is set, a token refreshed by
            // another caller during the wait is returned instead of refreshing twice.
            now = _timeProvider.GetUtcNow();
            if (!forceRefresh && string.Equals(_memoryProfileId, profile.Id, StringComparison.Ordinal) &&
                !string.IsNullOrWhiteSpace(_accessToken) && _accessTokenExpiresAt > now.AddMinutes(1)) return _accessToken;

            var refreshToken = await _secureStore.GetAsync(RefreshKey(profile.Id), cancellationToken).ConfigureAwait(false);
            // No stored refresh token means no full session; null is returned without clearing
            // anything.
            if (string.IsNullOrWhiteSpace(refreshToken)) return null;

            // Rotation must record a genuinely returned replacement; no continuation cancellation mixes parent-request lifetimes.
            var uninterrupted = CancellationToken.None;
            try
            {
                var request = new RefreshSessionRequest
                {
                    RefreshToken = refreshToken,
                    DeviceId = await GetDeviceIdAsync(uninterrupted).ConfigureAwait(false),
                };
                var response = await PostAnonymousAsync<RefreshSessionRequest, LoginResponse>(
                        "refresh", request, uninterrupted)
                    .ConfigureAwait(false);
                // A response with Success false removes the profile's stored and in-memory
                // session, so later calls return null until the user signs in again.
                if (!response.Success) { await ClearProfileSessionAsync(profile.Id, uninterrupted).ConfigureAwait(false); return null; }
                // AcceptSessionAsync stores the rotated refresh token and sets _accessToken, which
                // is then returned; an onboarding response here leaves _accessToken null.
                await AcceptSessionAsync(response, uninterrupted).ConfigureAwait(false);
                return _accessToken;
            }
            catch (ClientSessionHttpException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized)
            {
                // Only a 401 clears the session; other HTTP errors and network failures propagate
                // and leave the stored refresh token for a later attempt.
                await ClearProfileSessionAsync(profile.Id, uninterrupted).ConfigureAwait(false);
                return null;
            }
        }
        finally { _refreshGate.Release(); }
    }

    /// <summary>
    /// Gives the sync layer a tenant and device pair only for a full session bound to a tenant that
    /// needs no setup; in all other cases it returns null.
    /// </summary>
    public async Task<ClientSyncContext?> GetCurrentAsync(CancellationToken cancellationToken = default)
    {
        // When nothing is in memory, the cached snapshot is loaded first, so sync can start
        // offline from a cache that is still valid.
        if (Current is null) await RestoreCachedAsync(cancellationToken).ConfigureAwait(false);
        Guid tenantId;
        // An onboarding session never yields a sync context.
        if (Current is { RequiresOnboarding: true } pending)
        {
            return null;
        }
        else if (Current?.Tenant is not { } tenant || tenant.RequiresSetup || (tenantId = tenant.Id) == Guid.Empty)
        {
            // A missing tenant, a tenant that still needs setup, or an empty tenant ID also yields
            // null; tenantId is assigned only when the last check is reached.
            return null;
        }
        var deviceId = await GetDeviceIdAsync(cancellationToken).ConfigureAwait(false);
        return new ClientSyncContext(tenantId, deviceId);
    }

    /// <summary>
    /// Turns a successful response into local session state. Each branch validates the response and
    /// throws InvalidDataException before it writes to storage or memory, so a malformed response
    /// leaves the previous state in place.
    /// </summary>
    private async Task AcceptSessionAsync(LoginResponse response, CancellationToken cancellationToken)
    {
        if (response.RequiresOnboarding)
        {
            // An onboarding response must carry an active user and a token, must not carry a
            // refresh token, and must expire in the future.
            if (response.User is not { IsActive: true } user ||
                string.IsNullOrWhiteSpace(response.Token) ||
                response.RefreshToken is not null ||
                response.AccessTokenExpiresAt is not { } expiresAt ||
                ToUtcOffset(expiresAt) <= _timeProvider.GetUtcNow())
            {
                throw new InvalidDataException("The server returned an invalid onboarding session.");
            }

            var onboardingProfile = await GetProfileAsync(cancellationToken).ConfigureAwait(false);
            // Any earlier full session for this profile is removed from storage, so a restart
            // comes back signed out rather than in that older session.
            await _secureStore.RemoveAsync(RefreshKey(onboardingProfile.Id), cancellationToken).ConfigureAwait(false);
            await _secureStore.RemoveAsync(CacheKey(onboardingProfile.Id), cancellationToken).ConfigureAwait(false);
            // In this state only the setup token is held in memory.
            _accessToken = null;
            _accessTokenExpiresAt = default;
            _memoryProfileId = onboardingProfile.Id;
            _onboardingToken = response.Token;

            // The refresh deadline is null here; GetOfflineDeadline uses OnboardingExpiresAt for
            // such snapshots, so the expiry timer fires at the server's setup deadline.
            SetCurrent(new ClientSessionSnapshot(
                onboardingProfile.Id,
                response.User,
                response.Tenant,
                _timeProvider.GetUtcNow(),
                null)
            {
                // Setup routing state is not an identity or subscription entitlement.
                RequiresOnboarding = true,
                OnboardingExpiresAt = ToUtcOffset(expiresAt),
            });
            return;
        }

        if (string.IsNullOrWhiteSpace(response.Token) || string.IsNullOrWhiteSpace(response.RefreshToken) || response.User is null)
            throw new InvalidDataException("The server returned an incomplete authenticated session.");

        var profile = await GetProfileAsync(cancellationToken).ConfigureAwait(false);
        var now = _timeProvider.GetUtcNow();
        var snapshot = new ClientSessionSnapshot(
            profile.Id,
            response.User,
            response.Tenant,
            now,
            response.RefreshTokenExpiresAt is { } refreshDeadline ? ToUtcOffset(refreshDeadline) : null);
        // The same IsUsableOffline check that RestoreCachedAsync applies, so any session accepted
        // here can also be restored from the cache.
        if (!snapshot.IsUsableOffline(now, _options.OfflineSessionLifetime))
        {
            throw new InvalidDataException("The server returned a session that is not bound to an active, accessible tenant.");
        }

        // Both writes happen before the in-memory fields change; if a write throws, the previous
        // in-memory session stays as it was.
        await _secureStore.SetAsync(RefreshKey(profile.Id), response.RefreshToken, cancellationToken).ConfigureAwait(false);
        await _secureStore.SetAsync(CacheKey(profile.Id), JsonSerializer.Serialize(snapshot, JsonOptions), cancellationToken).ConfigureAwait(false);

        _memoryProfileId = profile.Id;
        _onboardingToken = null;
        _accessToken = response.Token;
        // Without a server expiry, 14 minutes is assumed; with the one-minute margin in
        // GetAccessTokenAsync the token is reused for about 13 minutes.
        _accessTokenExpiresAt = response.AccessTokenExpiresAt is { } accessExpiry ? ToUtcOffset(accessExpiry) : now.AddMinutes(14);
        SetCurrent(snapshot);
    }


    /// <summary>Loads the authenticated or setup-only account profile.</summary>
    public Task<UserDto> GetAccountAsync(CancellationToken cancellationToken = default) =>
        SendOnboardingAsync<UserDto>(HttpMethod.Get, "account", null, cancellationToken);

    /// <summary>Starts email ownership verification from the shell's current UI language.</summary>
    public Task<AccountEmailResponse> SendEmailVerificationAsync(
        string culture,
        CancellationToken cancellationToken = default) =>
        SendOnboardingAsync<AccountEmailResponse>(
            HttpMethod.Post,
            "email-verification",
            new EmailVerificationRequest { Culture = culture },
            cancellationToken);

    /// <summary>Creates a clinic from the setup/startup token without changing an existing account.</summary>
    public Task<TenantDto> CreateClinicAsync(
        TenantCreateDto request,
        CancellationToken cancellationToken = default) =>
        SendOnboardingAsync<TenantDto>(HttpMethod.Post, "tenants", request, cancellationToken);

    /// <summary>Loads pending clinic invitations using the setup/startup token.</summary>
    public Task<List<TenantInvitationDto>> GetInvitationsAsync(CancellationToken cancellationToken = default) =>
        SendOnboardingAsync<List<TenantInvitationDto>>(
            HttpMethod.Get, "invitations", null, cancellationToken);

    /// <summary>Accepts or declines an invitation owned by the matching verified email.</summary>
    public Task<bool> RespondToInvitationAsync(
        Guid id,
        bool accept,
        CancellationToken cancellationToken = default) =>
        SendOnboardingAsync<bool>(
            HttpMethod.Post,
            $"invitations/{id}/{(accept ? "accept" : "decline")}",
            null,
            cancellationToken);

    /// <summary>Previews an invitation link from its token.</summary>
    public Task<InvitationTokenResponse> PreviewInvitationLinkAsync(
        string token,
        CancellationToken cancellationToken = default) =>
        SendOnboardingAsync<InvitationTokenResponse>(
            HttpMethod.Post,
            "invitations/preview",
            new InvitationTokenRequest { Token = token },
            cancellationToken);

    /// <summary>Consumes an invitation token bound to the authenticated account's verified email.</summary>
    public Task<InvitationTokenResponse> AcceptInvitationLinkAsync(
        string token,
        CancellationToken cancellationToken = default) =>
        SendOnboardingAsync<InvitationTokenResponse>(
            HttpMethod.Post,
            "invitations/accept-link",
            new InvitationTokenRequest { Token = token },
            cancellationToken);

    /// <summary>Loads the first-profile setup screen for a tenant.</summary>
    public Task<ClinicSetupDto> GetClinicSetupAsync(
        Guid tenantId,
        CancellationToken cancellationToken = default) =>
        SendOnboardingAsync<ClinicSetupDto>(
            HttpMethod.Get, $"tenants/{tenantId}/setup", null, cancellationToken);

    /// <summary>Creates the first profile and completes onboarding on the server.</summary>
    public Task<ClinicProfileDto> SaveClinicSetupAsync(
        Guid tenantId,
        ClinicProfileCreateUpdateDto request,
        CancellationToken cancellationToken = default) =>
        SendOnboardingAsync<ClinicProfileDto>(
            HttpMethod.Put, $"tenants/{tenantId}/setup", request, cancellationToken);

    /// <summary>
    /// Sends to an onboarding/ route. Outside an onboarding session it is an ordinary authenticated
    /// call with refresh and retry. Inside one it uses the in-memory setup token with no refresh
    /// and no retry, since that session has no refresh token.
    /// </summary>
    private async Task<T> SendOnboardingAsync<T>(
        HttpMethod method,
        string route,
        object? body,
        CancellationToken cancellationToken)
    {
        if (Current?.RequiresOnboarding != true)
            return await SendAuthenticatedAsync<T>(
                    method, "onboarding/" + route, body, cancellationToken)
                .ConfigureAwait(false);

        var profile = await GetProfileAsync(cancellationToken).ConfigureAwait(false);
        // The setup token is used only while it belongs to the active profile and its deadline is
        // still ahead; otherwise the user has to sign in again.
        if (_memoryProfileId != profile.Id ||
            string.IsNullOrWhiteSpace(_onboardingToken) ||
            Current?.OnboardingExpiresAt is not { } deadline ||
            deadline <= _timeProvider.GetUtcNow())
        {
            throw new ClientSessionHttpException(
                "Your setup session has expired. Sign in again to continue.",
                HttpStatusCode.Unauthorized);
        }

        using var request = CreateRequest(
            profile,
            method,
            "onboarding/" + route,
            body,
            _onboardingToken);
        var client = _httpClientFactory.CreateClient(HttpClientName);
        using var response = await client.SendAsync(
                request, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
            .ConfigureAwait(false);
        // A 401 is thrown by ReadAsync as it is; the onboarding session is not cleared here.
        return await ReadAsync<T>(response, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Sends the body without an Authorization header; a non-success status throws
    /// ClientSessionHttpException through ReadAsync.
    /// </summary>
    private async Task<TResponse> PostAnonymousAsync<TRequest, TResponse>(
        string route,
        TRequest body,
        CancellationToken cancellationToken)
    {
        var profile = await GetProfileAsync(cancellationToken).ConfigureAwait(false);
        using var request = CreateRequest(profile, HttpMethod.Post, route, body, null);
        var client = _httpClientFactory.CreateClient(HttpClientName);
        using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
            .ConfigureAwait(false);
        return await ReadAsync<TResponse>(response, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Unlike PostAnonymousAsync, a 400 or 401 whose body is a LoginResponse with Success false and
    /// a non-empty Message is returned instead of thrown, so sign-in and validation messages can be
    /// shown to the user.
    /// </summary>
    private async Task<LoginResponse> PostCredentialsAsync<TRequest>(
        string route,
        TRequest body,
        CancellationToken cancellationToken)
    {
        var profile = await GetProfileAsync(cancellationToken).ConfigureAwait(false);
        using var request = CreateRequest(profile, HttpMethod.Post, route, body, null);
        using var response = await _httpClientFactory.CreateClient(HttpClientName)
            .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
            .ConfigureAwait(false);

        if (response.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.Unauthorized)
        {
            // Buffering lets the body be read twice: once here as a LoginResponse, and again by
            // ReadAsync as error text when it is not one.
            await response.Content.LoadIntoBufferAsync(cancellationToken).ConfigureAwait(false);
            var apiResponse = await TryReadLoginResponseAsync(response, cancellationToken).ConfigureAwait(false);
            // A 400 or 401 with an empty message, Success true, or an unreadable body falls
            // through to ReadAsync, which throws with the status and body text.
            if (apiResponse is { Success: false, Message: { } message and not "" })
            {
                return apiResponse;
            }
        }

        return await ReadAsync<LoginResponse>(response, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns null instead of throwing when the body is not valid JSON or its content type is not
    /// supported, leaving the status-based error to the caller.
    /// </summary>
    private static async Task<LoginResponse?> TryReadLoginResponseAsync(
        HttpResponseMessage response,
        CancellationToken cancellationToken)
    {
        try
        {
            return await response.Content
                .ReadFromJsonAsync<LoginResponse>(JsonOptions, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (JsonException)
        {
            return null;
        }
        catch (NotSupportedException)
        {
            return null;
        }
    }

    /// <summary>
    /// Sends with the current access token; on a 401 it forces one refresh and retries once with
    /// the new token. Any status except 401 on the first attempt, and any status on the retry, goes
    /// to ReadAsync.
    /// </summary>
    private async Task<TResponse> SendAuthenticatedAsync<TResponse>(
        HttpMethod method,
        string route,
        object? body,
        CancellationToken cancellationToken)
    {
        var profile = await GetProfileAsync(cancellationToken).ConfigureAwait(false);
        // Without a token (no full session, or an onboarding session) this throws before any
        // request is made.
        var token = await GetAccessTokenAsync(false, cancellationToken).ConfigureAwait(false) ??
                    throw new ClientSessionHttpException("An online authenticated session is required.", HttpStatusCode.Unauthorized);

        using var firstRequest = CreateRequest(profile, method, route, body, token);
        using var firstResponse = await _httpClientFactory.CreateClient(HttpClientName)
            .SendAsync(firstRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
            .ConfigureAwait(false);
        if (firstResponse.StatusCode != HttpStatusCode.Unauthorized)
        {
            return await ReadAsync<TResponse>(firstResponse, cancellationToken).ConfigureAwait(false);
        }

        // A failed refresh here has already cleared a rejected session, so this 401 means the user
        // must sign in again.
        token = await GetAccessTokenAsync(true, cancellationToken).ConfigureAwait(false) ??
                throw new ClientSessionHttpException("The client session has expired.", HttpStatusCode.Unauthorized);
        // A new message is built because an HttpRequestMessage that has already been sent cannot
        // be sent again.
        using var retryRequest = CreateRequest(profile, method, route, body, token);
        using var retryResponse = await _httpClientFactory.CreateClient(HttpClientName)
            .SendAsync(retryRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
            .ConfigureAwait(false);
        return await ReadAsync<TResponse>(retryResponse, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Used by logout: with no token nothing is sent, and a 401 is ignored; other failure statuses
    /// throw through ReadAsync.
    /// </summary>
    private async Task SendAuthenticatedNoContentAsync(
        HttpMethod method,
        string route,
        object? body,
        CancellationToken cancellationToken)
    {
        var profile = await GetProfileAsync(cancellationToken).ConfigureAwait(false);
        var accessToken = await GetAccessTokenAsync(false, cancellationToken).ConfigureAwait(false);
        if (accessToken is null)
        {
            return;
        }

        using var request = CreateRequest(profile, method, route, body, accessToken);
        using var response = await _httpClientFactory.CreateClient(HttpClientName)
            .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
            .ConfigureAwait(false);

        if (!response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.Unauthorized)
        {
            // Called only to build and throw the error, since this line runs only for a
            // non-success status.
            await ReadAsync<object>(response, cancellationToken).ConfigureAwait(false);
        }
    }


    /// <summary>
    /// Makes one tenant-selection attempt with the tokens already held. It returns null when no
    /// in-memory token matches the profile or the server answers 401, so SelectTenantAsync can
    /// refresh and retry.
    /// </summary>
    private async Task<LoginResponse?> TrySelectTenantWithCurrentTokensAsync(
        ServerProfile profile,
        Guid tenantId,
        string deviceId,
        CancellationToken cancellationToken)
    {
        // Held for the whole exchange, so a concurrent refresh cannot rotate the refresh token
        // between reading it here and the server consuming it.
        await _refreshGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (!string.Equals(_memoryProfileId, profile.Id, StringComparison.Ordinal) ||
                string.IsNullOrWhiteSpace(_accessToken))
            {
                return null;
            }

            // A missing stored refresh token throws a 401 directly rather than returning null, so
            // this case is not retried.
            var refreshToken = await GetRequiredRefreshTokenAsync(profile.Id, cancellationToken).ConfigureAwait(false);
            using var request = CreateRequest(
                profile,
                HttpMethod.Post,
                "select-tenant",
                new TenantSelectionRequest
                {
                    TenantId = tenantId,
                    RefreshToken = refreshToken,
                    DeviceId = deviceId,
                },
                _accessToken);
            using var httpResponse = await _httpClientFactory.CreateClient(HttpClientName)
                .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
                .ConfigureAwait(false);
            if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                return null;
            var response = await ReadAsync<LoginResponse>(httpResponse, cancellationToken).ConfigureAwait(false);
            // A success is accepted while still inside the gate, so the new refresh token is
            // stored before another refresh can start; Success false returns without changing
            // local state.
            if (response.Success)
                await AcceptSessionAsync(response, cancellationToken).ConfigureAwait(false);
            return response;
        }
        finally
        {
            _refreshGate.Release();
        }
    }

    /// <summary>
    /// Builds every request this class sends: a URI under api/client-session/ on the profile's
    /// base, a JSON Accept header, an optional bearer token and an optional JSON body.
    /// </summary>
    private static HttpRequestMessage CreateRequest(
        ServerProfile profile,
        HttpMethod method,
        string route,
        object? body,
        string? accessToken)
    {
        // Preserve a base path such as /valmerex/ when resolving the API route.
        var baseUri = profile.BaseUri.AbsoluteUri.EndsWith("/", StringComparison.Ordinal)
            ? profile.BaseUri
            : new Uri(profile.BaseUri.AbsoluteUri + "/");
        // With the slash ensured, a base path /app/ and the route login resolve to
        // /app/api/client-session/login.
        var uri = new Uri(baseUri, "api/client-session/" + route);
        var request = new HttpRequestMessage(method, uri);
        request.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
        // A null or whitespace token adds no Authorization header, which is how the anonymous
        // calls are sent.
        if (!string.IsNullOrWhiteSpace(accessToken))
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
        if (body is not null)
            request.Content = JsonContent.Create(body, body.GetType(), options: JsonOptions);
        return request;
    }

    /// <summary>
    /// Turns a response into T or throws ClientSessionHttpException with the status code; callers
    /// depend on that status, for example GetAccessTokenAsync clears the session only on a 401.
    /// </summary>
    private static async Task<T> ReadAsync<T>(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        if (!response.IsSuccessStatusCode)
        {
            var body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            // For example, a 5,000-character error page is cut to its first 1,000 characters
            // before it goes into the exception message.
            if (body.Length > 1000) body = body[..1000]; // Never surface a huge error body.
            throw new ClientSessionHttpException(
                $"The client-session server returned {(int)response.StatusCode} ({response.ReasonPhrase}). {body}",
                response.StatusCode);
        }

        // A successful response whose JSON body is null also throws, carrying the success status
        // code.
        return await response.Content.ReadFromJsonAsync<T>(JsonOptions, cancellationToken).ConfigureAwait(false)
               ?? throw new ClientSessionHttpException("The client-session server returned an empty response.", response.StatusCode);
    }

    /// <summary>
    /// Called at the start of most operations, so the options and the active profile are validated
    /// each time and a profile switch takes effect on the next call.
    /// </summary>
    private async Task<ServerProfile> GetProfileAsync(CancellationToken cancellationToken)
    {
        _options.Validate();
        var profile = await _profiles.GetActiveAsync(cancellationToken).ConfigureAwait(false)
                      ?? throw new InvalidOperationException("No server profile is selected.");
        profile.Validate(_options.AllowInsecureLoopback);
        return profile;
    }

    /// <summary>
    /// Creates a device ID on first use and stores it, so later logins, refreshes and tenant
    /// selections send the same value.
    /// </summary>
    private async Task<string> GetDeviceIdAsync(CancellationToken cancellationToken)
    {
        var existing = await _secureStore.GetAsync(DeviceIdKey, cancellationToken).ConfigureAwait(false);
        if (!string.IsNullOrWhiteSpace(existing))
            return existing;
        // Format D gives 32 hex digits grouped with hyphens.
        var generated = Guid.NewGuid().ToString("D");
        await _secureStore.SetAsync(DeviceIdKey, generated, cancellationToken).ConfigureAwait(false);
        return generated;
    }

    /// <summary>
    /// Used only for tenant switching, where a missing refresh token is an authentication failure
    /// rather than a signed-out state.
    /// </summary>
    private async Task<string> GetRequiredRefreshTokenAsync(string profileId, CancellationToken cancellationToken)
    {
        var refreshToken = await _secureStore.GetAsync(RefreshKey(profileId), cancellationToken).ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(refreshToken))
            throw new ClientSessionHttpException(
                "The current refresh token is required to change tenants.",
                HttpStatusCode.Unauthorized);
        return refreshToken;
    }

    /// <summary>
    /// Removes both stored entries for the profile; the in-memory tokens and Current are cleared
    /// only when they belong to that same profile, so clearing another profile leaves the active
    /// session alone.
    /// </summary>
    private async Task ClearProfileSessionAsync(string profileId, CancellationToken cancellationToken)
    {
        await _secureStore.RemoveAsync(RefreshKey(profileId), cancellationToken).ConfigureAwait(false);
        await _secureStore.RemoveAsync(CacheKey(profileId), cancellationToken).ConfigureAwait(false);
        if (string.Equals(_memoryProfileId, profileId, StringComparison.Ordinal))
        {
            _memoryProfileId = null;
            _accessToken = null;
            _onboardingToken = null;
            _accessTokenExpiresAt = default;
            SetCurrent(null);
        }
    }
    /// <summary>
    /// Replaces the snapshot and re-arms the expiry timer under the lock, then raises
    /// SessionChanged after the lock is released.
    /// </summary>
    private void SetCurrent(ClientSessionSnapshot? snapshot)
    {
        lock (_sessionStateGate)
        {
            _current = snapshot;
            // The previous timer is always disposed, so only the newest snapshot has a pending
            // expiry.
            _offlineExpiryTimer?.Dispose();
            _offlineExpiryTimer = null;
            if (snapshot is not null)
            {
                // For example, a snapshot validated now with a 7-day lifetime and no earlier
                // refresh or subscription deadline gets a timer due in 7 days; a deadline already
                // passed fires at once.
                var delay = GetOfflineDeadline(snapshot, _options.OfflineSessionLifetime) - _timeProvider.GetUtcNow();
                if (delay < TimeSpan.Zero) delay = TimeSpan.Zero;
                // The state tuple carries the snapshot so the callback can tell whether it is
                // still current; the lambda is static and captures nothing.
                _offlineExpiryTimer = _timeProvider.CreateTimer(
                    static state =>
                    {
                        var (manager, expected) = ((ClientSessionManager, ClientSessionSnapshot))state!;
                        manager.ExpireCachedSession(expected);
                    },
                    (this, snapshot),
                    delay,
                    Timeout.InfiniteTimeSpan);
            }
        }

        // Handlers run without the lock held and may see a later snapshot through Current if
        // another change happened in between.
        SessionChanged?.Invoke(this, snapshot);
    }

    /// <summary>
    /// Timer callback: it does nothing if the snapshot was replaced meanwhile and re-arms itself if
    /// the snapshot is still usable. Otherwise it clears the in-memory state, notifies listeners
    /// and removes the stored data in the background.
    /// </summary>
    private void ExpireCachedSession(ClientSessionSnapshot expected)
    {
        string? removedProfileId = null;
        lock (_sessionStateGate)
        {
            if (!ReferenceEquals(_current, expected)) return;
            // Covers a timer that fires early; the timer is reset to the recomputed deadline
            // instead of clearing a session that IsUsableOffline still accepts.
            if (expected.IsUsableOffline(_timeProvider.GetUtcNow(), _options.OfflineSessionLifetime))
            {
                var nextDelay = GetOfflineDeadline(expected, _options.OfflineSessionLifetime) - _timeProvider.GetUtcNow();
                _offlineExpiryTimer?.Change(nextDelay > TimeSpan.Zero ? nextDelay : TimeSpan.Zero, Timeout.InfiniteTimeSpan);
                return;
            }

            removedProfileId = expected.ServerProfileId;
            _current = null;
            _memoryProfileId = null;
            _accessToken = null;
            _onboardingToken = null;
            _accessTokenExpiresAt = default;
            _offlineExpiryTimer?.Dispose();
            _offlineExpiryTimer = null;
        }

        // Raised outside the lock, as in SetCurrent.
        SessionChanged?.Invoke(this, null);
        // Not awaited, because this runs in the timer callback; the removal method catches and
        // logs its own failures.
        _ = RemovePersistedSessionAfterExpiryAsync(removedProfileId);
    }

    /// <summary>
    /// Failures are only logged at debug level; on the next restore RestoreCachedAsync rejects the
    /// stale snapshot again once IsUsableOffline fails.
    /// </summary>
    private async Task RemovePersistedSessionAfterExpiryAsync(string profileId)
    {
        try
        {
            await _secureStore.RemoveAsync(RefreshKey(profileId), CancellationToken.None).ConfigureAwait(false);
            await _secureStore.RemoveAsync(CacheKey(profileId), CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Could not remove an expired cached client session from secure storage");
        }
    }

    /// <summary>
    /// The flag is checked under the lock, so only the first call disposes anything; after that,
    /// waiting on the disposed gate in a refresh or tenant switch throws ObjectDisposedException.
    /// </summary>
    public void Dispose()
    {
        lock (_sessionStateGate)
        {
            if (_disposed) return;
            _disposed = true;
            _offlineExpiryTimer?.Dispose();
            _offlineExpiryTimer = null;
        }
        _refreshGate.Dispose();
    }

    /// <summary>
    /// Picks the earliest of three times: validation time plus the offline lifetime, the refresh
    /// token's expiry, and the tenant's subscription access expiry. For example, validation at T
    /// with a 30-day lifetime and a refresh expiry at T+14 days gives T+14 days.
    /// </summary>
    internal static DateTimeOffset GetOfflineDeadline(
        ClientSessionSnapshot snapshot,
        TimeSpan offlineSessionLifetime)
    {
        // An onboarding snapshot without a deadline falls through to the general rule below.
        if (snapshot.RequiresOnboarding && snapshot.OnboardingExpiresAt is { } setupDeadline)
            return setupDeadline;

        // Keep the local expiry timer aligned with, but never beyond, the persisted offline predicate.
        var deadline = snapshot.ValidatedAt + offlineSessionLifetime;
        if (snapshot.RefreshTokenExpiresAt is { } refreshDeadline && refreshDeadline < deadline)
            deadline = refreshDeadline;
        if (snapshot.Tenant?.SubscriptionAccessExpiresAt is { } accessDeadline)
        {
            // Converted like other server timestamps, so an Unspecified kind is read as UTC.
            var converted = ToUtcOffset(accessDeadline);
            if (converted < deadline) deadline = converted;
        }
        return deadline;
    }

    /// <summary>
    /// Separate prefixes keep each profile's refresh token and snapshot under two keys, which
    /// ClearProfileSessionAsync removes together.
    /// </summary>
    private static string RefreshKey(string profileId) => "valmerex.client.refresh." + HashProfileId(profileId);

    private static string CacheKey(string profileId) => "valmerex.client.cache." + HashProfileId(profileId);

    /// <summary>
    /// Storage keys carry the first 24 hex characters (96 bits) of the SHA-256 of the profile ID,
    /// not the ID itself. A refresh key is therefore "valmerex.client.refresh." followed by 24 hex
    /// characters.
    /// </summary>
    private static string HashProfileId(string profileId) => Convert.ToHexString(
        SHA256.HashData(Encoding.UTF8.GetBytes(profileId)))[..24];

    /// <summary>
    /// Normalises server DateTime values to a zero-offset DateTimeOffset: a UTC value is kept, a
    /// Local one is converted, and an Unspecified one is taken as UTC. For example, 08:00 Local at
    /// UTC+2 becomes 06:00+00:00.
    /// </summary>
    private static DateTimeOffset ToUtcOffset(DateTime value) => new(value.Kind switch
    {
        DateTimeKind.Utc => value,
        DateTimeKind.Local => value.ToUniversalTime(),
        _ => DateTime.SpecifyKind(value, DateTimeKind.Utc),
    }, TimeSpan.Zero);


    /// <summary>
    /// Accepts only a same-site path for the browser handoff. On non-Windows platforms a rooted
    /// path such as /settings parses as an absolute file URI, which is why file URIs are let
    /// through.
    /// </summary>
    internal static void ValidateLocalReturnPath(string returnPath)
    {
        // For example, /settings?tab=2 passes; //host/x is protocol-relative and fails, as does
        // any path with a backslash or control character.
        if (string.IsNullOrWhiteSpace(returnPath) ||
            !returnPath.StartsWith("/", StringComparison.Ordinal) ||
            returnPath.StartsWith("//", StringComparison.Ordinal) ||
            returnPath.Contains('\\') ||
            returnPath.Any(char.IsControl) ||
            // Absolute URLs and custom schemes are open redirects once decoded by a browser.
            (Uri.TryCreate(returnPath, UriKind.Absolute, out var absoluteReturn) && !absoluteReturn.IsFile))
        {
            throw new ArgumentException("The handoff return path must be a safe local path.", nameof(returnPath));
        }

        // Check only the before-query path: after a literal "?" or "#", "%2f" and "%5c" are
        // ordinary encoded characters in the target page's own sorting, search, or locale query.
        var separator = returnPath.IndexOfAny(['?', '#']);
        // For example, /reports?sort=a%2Fb passes because the encoded slash is in the query, while
        // /a%2F..%2Fb fails.
        var pathOnly = separator < 0 ? returnPath : returnPath[..separator];
        // Encoded CR and LF are checked across the whole string, query and fragment included,
        // unlike the encoded slashes.
        if (pathOnly.Contains("%2f", StringComparison.OrdinalIgnoreCase) ||
            pathOnly.Contains("%5c", StringComparison.OrdinalIgnoreCase) ||
            returnPath.Contains("%0d", StringComparison.OrdinalIgnoreCase) ||
            returnPath.Contains("%0a", StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException("The handoff return path must be a safe local path.", nameof(returnPath));
        }
    }
}
