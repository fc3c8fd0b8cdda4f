using System.Collections.Frozen;
using System.Reflection;
using System.Security.Claims;
using Microsoft.AspNetCore.Components;

namespace ValmeRex.Shared.UI.Services;

/// <summary>
/// Lets a shell reuse the authorization declared on the pages of this assembly.
///
/// The page assembly is indexed by route once, and the user's permission claims are copied as
/// <c>Permission</c> claims before a page's policy is evaluated.
/// </summary>
public static class PageAccess
{
    private const string WebPermissionClaim = "valmerex/permission";

    /// <summary>
    /// Whether the shell should offer a link at all. A route without an index entry names no page in
    /// this assembly and is always offered; otherwise the page's own policy decides.
    /// </summary>
    public static bool CanOpen(string href, ClaimsPrincipal user)
    {
        ArgumentNullException.ThrowIfNull(href);
        ArgumentNullException.ThrowIfNull(user);

        // Query and fragment are dropped, so "patients?id=3#top" looks up "patients".
        var path = href.Split('?', '#')[0];

        // Route lookup ignores case.
        return !PagesByRoute.TryGetValue(Normalize(path), out var page)
            || HybridRoutePolicy.Offers(page, WithAppPermissionClaims(user));
    }

    /// <summary>
    /// "/patients/" and the template "patients" meet under one key; "/" becomes the empty route.
    /// </summary>
    private static string Normalize(string route) => route.Trim('/');

    private static ClaimsPrincipal WithAppPermissionClaims(ClaimsPrincipal user)
    {
        var web = user.FindAll(WebPermissionClaim).ToList();
        // Without web permission claims the user is passed on unchanged.
        if (web.Count == 0)
            return user;

        // Claims from all identities are merged into one; a non-empty authentication type keeps it
        // authenticated.
        var identity = new ClaimsIdentity(user.Claims, user.Identity?.AuthenticationType ?? "AppAuth");
        identity.AddClaims(web.Select(claim => new Claim("Permission", claim.Value)));
        return new ClaimsPrincipal(identity);
    }

    /// <summary>
    /// The first page registered for each route. A route with a parameter segment has no single URL,
    /// so it is left out.
    /// </summary>
    private static readonly FrozenDictionary<string, Type> PagesByRoute = typeof(PageAccess).Assembly
        .GetTypes()
        .SelectMany(type => type.GetCustomAttributes<RouteAttribute>(inherit: false)
            .Where(route => !route.Template.Contains('{'))
            .Select(route => (Route: Normalize(route.Template), Page: type)))
        .GroupBy(entry => entry.Route, StringComparer.OrdinalIgnoreCase)
        .ToFrozenDictionary(group => group.Key, group => group.First().Page, StringComparer.OrdinalIgnoreCase);
}
