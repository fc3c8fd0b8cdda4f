/*
 * Turns the shared session's current user into a claims principal for Blazor authorization. Each
 * state request first awaits session initialization, then builds claims from the user's id,
 * username, display name, optional email and tenant, roles and permissions. Session changes are
 * forwarded as authentication-state changes, so the UI re-reads state whenever the user changes.
 */
using Microsoft.AspNetCore.Components.Authorization;
using System.Security.Claims;

namespace ValmeRex.Shared.UI.Services;

public class AppAuthenticationStateProvider : AuthenticationStateProvider
{
    private readonly AppSessionState _session;

    public AppAuthenticationStateProvider(AppSessionState session)
    {
        _session = session;
        // The subscription is made in the constructor and never removed, so each Changed event
        // makes subscribers rebuild state through GetAuthenticationStateAsync.
        _session.Changed += () => NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
    }

    public override async Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        await _session.EnsureInitializedAsync();
        var user = _session.CurrentUser;
        if (user is null)
        {
            // An identity built without an authentication type has IsAuthenticated false, so a
            // missing user reads as anonymous.
            var unauthenticated = new ClaimsIdentity();
            return new AuthenticationState(new ClaimsPrincipal(unauthenticated));
        }

        var claims = new List<Claim>
        {
            new(ClaimTypes.NameIdentifier, user.Id.ToString()),
            new(ClaimTypes.Name, user.Username),
            new("DisplayName", user.DisplayName),
        };

        if (!string.IsNullOrEmpty(user.Email))
            claims.Add(new Claim(ClaimTypes.Email, user.Email));

        if (user.TenantId is not null)
            claims.Add(new Claim("TenantId", user.TenantId.Value.ToString()));

        // Add role claims
        foreach (var role in user.Roles)
            claims.Add(new Claim(ClaimTypes.Role, role));

        // Add permission claims
        foreach (var permission in user.Permissions)
            claims.Add(new Claim("Permission", permission));

        // Passing the authentication type "AppAuth" is what makes IsAuthenticated true for this
        // identity.
        var identity = new ClaimsIdentity(claims, "AppAuth");
        var principal = new ClaimsPrincipal(identity);
        return new AuthenticationState(principal);
    }
}
