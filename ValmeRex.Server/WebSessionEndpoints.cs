/*
 * Keeps the web UI's signed-in state in an authentication cookie. ServerHostSessionBridge answers
 * session questions from the current authentication state. After a login, registration, clinic
 * choice or sign-out, it instead records a pending snapshot and a pending endpoint path, which
 * take priority until the page follows that path. The /auth endpoints in WebSessionEndpoints
 * redeem the ticket carried in the path. That is either a two-minute WebSignInTickets value or a
 * one-time handoff from the session store. SignInAsync then reloads the user from the ids and
 * writes the cookie before redirecting to a local return URL.
 */
using System.Security.Claims;
using System.Text.Json;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Shared.UI.Services;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Options;

namespace ValmeRex.Server;

/// <summary>
/// The web UI's session: a cookie. A Blazor circuit cannot write cookies, so a sign-in or a
/// clinic choice made in a page leaves a short-lived ticket, and the page then loads
/// <see cref="GetPendingNavigationUrl"/>, whose endpoint writes the cookie and goes on to the target.
/// </summary>
public sealed class ServerHostSessionBridge(
    AuthenticationStateProvider authenticationState,
    IAuthService authService,
    IClientSessionService clientSessions,
    WebSignInTickets tickets,
    IOptions<GoogleSignInOptions> google) : IHostSessionBridge
{
    /// <summary>
    /// Holds the user, and the clinic if one was chosen, that this bridge has accepted but the
    /// cookie does not hold yet. While set, it wins over the authentication state, because the
    /// cookie only changes once the page has followed _pendingPath.
    /// </summary>
    private HostSessionSnapshot? _pending;
    /// <summary>
    /// Holds a relative endpoint URL with its ticket already escaped, or null when nothing awaits
    /// navigation. GetPendingNavigationUrl appends the returnUrl parameter to it.
    /// </summary>
    private string? _pendingPath;

    /// <summary>
    /// Returns the pending snapshot if there is one. Otherwise it reads the cookie's principal: no
    /// user id gives null, and without a TenantId claim the snapshot is the bare account with a
    /// null tenant.
    /// </summary>
    public async ValueTask<HostSessionSnapshot?> GetSessionSnapshotAsync()
    {
        if (_pending is not null)
            return _pending;
        var principal = (await authenticationState.GetAuthenticationStateAsync()).User;
        var userId = ClientSessionEndpoints.UserId(principal);
        if (userId == Guid.Empty)
            return null;
        // Guid.TryParse fails on a null value, so a missing claim and a malformed claim both take
        // the account-only branch.
        if (!Guid.TryParse(principal.FindFirst("TenantId")?.Value, out var tenantId))
            return await authService.GetAccountByIdAsync(userId) is { } account ? new HostSessionSnapshot(account, null) : null;

        var user = await authService.GetUserForTenantAsync(userId, tenantId);
        // The tenant DTO is looked up among the user's accessible tenants, so it is null if that
        // membership no longer appears there.
        var tenant = (await clientSessions.GetAccessibleTenantsAsync(userId)).FirstOrDefault(t => t.Id == tenantId);
        // A user who can no longer be loaded for the claimed tenant yields null, so the page sees
        // no session even though the cookie still exists.
        return user is null ? null : new HostSessionSnapshot(user, tenant);
    }

    /// <summary>
    /// Login and registration both pass the service's response through Remember, which arms a
    /// pending sign-in only when the response succeeded.
    /// </summary>
    public async Task<LoginResponse> LoginAsync(LoginRequest request, CancellationToken cancellationToken = default) =>
        Remember(await authService.LoginAsync(request));

    public async Task<LoginResponse> RegisterAsync(RegisterRequest request, CancellationToken cancellationToken = default) =>
        Remember(await authService.RegisterAsync(request));

    public async Task<IReadOnlyList<TenantDto>> GetAccessibleTenantsAsync(CancellationToken cancellationToken = default)
    {
        var snapshot = await GetSessionSnapshotAsync();
        // Goes through GetSessionSnapshotAsync, so right after a login, before the cookie exists,
        // the pending user's tenants are returned. With no session the result is an empty list.
        return snapshot is null ? [] : await clientSessions.GetAccessibleTenantsAsync(snapshot.User.Id, cancellationToken);
    }

    /// <summary>
    /// Applies the same rules as the client's tenant selection: a verified email, a membership,
    /// and the subscription gate (an administrator may still finish a clinic's setup).
    /// </summary>
    public async Task SetSelectedTenantAsync(TenantDto tenant, CancellationToken cancellationToken = default)
    {
        var snapshot = await GetSessionSnapshotAsync() ?? throw new InvalidOperationException("Sign in first.");
        var account = await authService.GetAccountByIdAsync(snapshot.User.Id);
        if (account is not { EmailVerified: true })
            throw new InvalidOperationException("Verify your email before you create, join or enter a clinic");
        // The membership is fetched from the service rather than taken from the passed DTO. As a
        // result, RequiresSetup, eligibility and AccessMessage below all come from the service.
        var membership = (await clientSessions.GetAccessibleTenantsAsync(snapshot.User.Id, cancellationToken)).FirstOrDefault(t => t.Id == tenant.Id);
        var user = membership is null ? null : await authService.GetUserForTenantAsync(snapshot.User.Id, tenant.Id);
        if (membership is null || user is null)
            throw new InvalidOperationException("You do not have access to this tenant.");

        // A web handoff is tried first, and its one-time ticket is later redeemed by
        // /auth/handoff. When the service returns no handoff, a signed two-minute ticket is issued
        // only to an administrator finishing setup of an eligible clinic. Any other case throws
        // the membership's access message. The "/" becomes the handoff's ReturnPath, which the
        // handoff endpoint uses only when no returnUrl is present.
        var handoff = await clientSessions.CreateWebHandoffAsync(user.Id, membership.Id, "/", cancellationToken);
        if (handoff is not null)
            _pendingPath = WebSessionEndpoints.HandoffPath + Uri.EscapeDataString(handoff.Ticket);
        else if (membership.RequiresSetup && membership.IsSubscriptionEligible && user.Roles.Contains("Administrator"))
            _pendingPath = WebSessionEndpoints.CompletePath + Uri.EscapeDataString(tickets.Protect(user.Id, membership.Id));
        else
            throw new InvalidOperationException(membership.AccessMessage ?? "You do not have access to this clinic.");
        // Set only after a path was chosen, so every exception above leaves the earlier pending
        // state unchanged.
        _pending = new HostSessionSnapshot(user, membership);
    }

    public Task SignOutAsync(CancellationToken cancellationToken = default)
    {
        // Clearing the snapshot makes GetSessionSnapshotAsync fall back to the cookie, which still
        // holds the user until the page follows /auth/logout.
        _pending = null;
        _pendingPath = WebSessionEndpoints.LogoutPath;
        return Task.CompletedTask;
    }

    public Task<bool> IsGoogleSignInAvailableAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult(google.Value.IsConfigured);

    public string? GetPendingNavigationUrl(string targetUrl) =>
        _pendingPath is null ? null : _pendingPath + (_pendingPath.Contains('?') ? "&" : "?") + "returnUrl=" + Uri.EscapeDataString(targetUrl);

    private LoginResponse Remember(LoginResponse response)
    {
        // Only a successful response carrying a user arms the bridge. The snapshot and ticket have
        // no tenant, so the first cookie holds the account alone; a failed response changes
        // nothing.
        if (response is { Success: true, User: { } user })
        {
            _pending = new HostSessionSnapshot(user, null);
            _pendingPath = WebSessionEndpoints.CompletePath + Uri.EscapeDataString(tickets.Protect(user.Id, null));
        }
        return response;
    }
}

/// <summary>Two-minute, tamper-proof sign-in tickets (ASP.NET Data Protection).</summary>
public sealed class WebSignInTickets(IDataProtectionProvider provider)
{
    /// <summary>
    /// The purpose string isolates these payloads, so a value protected under another purpose fails
    /// to unprotect here. The time-limited wrapper embeds an expiry in each payload.
    /// </summary>
    private readonly ITimeLimitedDataProtector _protector =
        provider.CreateProtector("ValmeRex.Server.WebSignIn").ToTimeLimitedDataProtector();

    public string Protect(Guid userId, Guid? tenantId) =>
        _protector.Protect(JsonSerializer.Serialize(new Ticket(userId, tenantId)), TimeSpan.FromMinutes(2));

    /// <summary>
    /// The out values are reset first, so callers see Guid.Empty and null on failure. A tampered,
    /// foreign or expired ticket raises CryptographicException, which becomes false.
    /// </summary>
    public bool TryUnprotect(string value, out Guid userId, out Guid? tenantId)
    {
        userId = Guid.Empty;
        tenantId = null;
        try
        {
            var ticket = JsonSerializer.Deserialize<Ticket>(_protector.Unprotect(value));
            // Deserialize returns null only when the payload is the JSON literal null.
            if (ticket is null)
                return false;
            (userId, tenantId) = (ticket.UserId, ticket.TenantId);
            return true;
        }
        catch (System.Security.Cryptography.CryptographicException)
        {
            return false;
        }
    }

    private sealed record Ticket(Guid UserId, Guid? TenantId);
}

/// <summary>
/// The two ticket path constants end with "ticket=", so the bridge appends an escaped ticket
/// directly after them. Their routes must stay in step with the MapGet names below.
/// </summary>
public static class WebSessionEndpoints
{
    public const string CompletePath = "/auth/complete?ticket=";
    public const string HandoffPath = "/auth/handoff?ticket=";
    public const string LogoutPath = "/auth/logout";

    public static void MapWebSessionEndpoints(this IEndpointRouteBuilder app)
    {
        // The group is anonymous because these routes are how a browser without a cookie obtains
        // one.
        var auth = app.MapGroup("/auth").AllowAnonymous();

        auth.MapGet("complete", async (string ticket, string? returnUrl, HttpContext http, WebSignInTickets tickets, IAuthService authService) =>
        {
            // Any ticket that fails to unprotect sends the browser to /login rather than returning
            // an error status.
            if (!tickets.TryUnprotect(ticket, out var userId, out var tenantId))
                return Results.Redirect("/login");
            return await SignInAsync(http, authService, userId, tenantId, returnUrl);
        });

        // The desktop's handoff and the web's clinic choice: a one-time ticket from the session store.
        auth.MapGet("handoff", async (string ticket, string? returnUrl, HttpContext http, IClientSessionStore store, IAuthService authService, CancellationToken ct) =>
        {
            var redemption = await store.RedeemWebHandoffAsync(ticket, ct);
            // The store alone decides whether the ticket is valid; a null redemption redirects to
            // /login.
            if (redemption is null)
                return Results.Redirect("/login");
            // An explicit returnUrl wins over the path stored with the handoff, and either one
            // still has to pass IsLocal in SignInAsync.
            return await SignInAsync(http, authService, redemption.UserId, redemption.TenantId, returnUrl ?? redemption.ReturnPath);
        });

        auth.MapGet("logout", async (HttpContext http, string? returnUrl) =>
        {
            // The returnUrl parameter is accepted, but this route always lands on /login.
            await http.SignOutAsync(ServerSetup.CookieScheme);
            return Results.Redirect("/login");
        });
    }

    /// <summary>Writes the cookie with the claims of the user in that clinic (or of the account alone).</summary>
    internal static async Task<IResult> SignInAsync(HttpContext http, IAuthService authService, Guid userId, Guid? tenantId, string? returnUrl)
    {
        // Reloads the user from the ids instead of relying on the ticket, so an account or
        // membership that is gone by now leads to /login.
        var user = tenantId is { } tenant
            ? await authService.GetUserForTenantAsync(userId, tenant)
            : await authService.GetAccountByIdAsync(userId);
        if (user is null)
            return Results.Redirect("/login");
        // Starts from the claims JwtClientAccessTokenIssuer.UserClaims builds, then adds TenantId,
        // which GetSessionSnapshotAsync reads back, and TenantKey when it is non-empty. An
        // account-only sign-in carries no TenantId claim.
        var claims = JwtClientAccessTokenIssuer.UserClaims(user);
        if (tenantId is { } id)
        {
            claims.Add(new Claim("TenantId", id.ToString()));
            if (!string.IsNullOrEmpty(user.TenantKey))
                claims.Add(new Claim("TenantKey", user.TenantKey));
        }
        await http.SignInAsync(ServerSetup.CookieScheme, new ClaimsPrincipal(new ClaimsIdentity(claims, ServerSetup.CookieScheme)));
        // The sign-in is recorded only after the cookie has been written.
        await authService.RecordSignInAsync(userId);
        // LocalRedirect throws on a non-local URL, so IsLocal screens the value first and anything
        // rejected falls back to "/".
        return Results.LocalRedirect(IsLocal(returnUrl) ? returnUrl! : "/");
    }

    /// <summary>
    /// Accepts only paths starting with exactly one slash. "/patients" passes, while "//host" and
    /// "/\host" are refused because browsers treat them as protocol-relative and would leave the
    /// site. Null, empty and absolute URLs fail the first checks.
    /// </summary>
    internal static bool IsLocal(string? url) =>
        !string.IsNullOrEmpty(url) && url.StartsWith('/') && !url.StartsWith("//", StringComparison.Ordinal) && !url.StartsWith("/\\", StringComparison.Ordinal);
}
