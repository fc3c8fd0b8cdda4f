/*
 * Decides whether a signed-in user holds a permission: unauthenticated users are refused, an
 * Administrator role claim grants everything, any non-blank Permission claims decide on their own,
 * and only when there are none do the given legacy roles count, all compared case-insensitively.
 */
using System.Security.Claims;

namespace ValmeRex.Services;

/// <summary>Pure permission policy.</summary>
public static class ClinicPermissionEvaluator
{
    public static bool IsGranted(ClaimsPrincipal user, string permission, IReadOnlyCollection<string> legacyRoles)
    {
        ArgumentNullException.ThrowIfNull(user);
        ArgumentException.ThrowIfNullOrWhiteSpace(permission);
        ArgumentNullException.ThrowIfNull(legacyRoles);
        if (user.Identity?.IsAuthenticated != true) return false;

        var roles = user.FindAll(ClaimTypes.Role).Select(claim => claim.Value).ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (roles.Contains(ClinicRoleDefaults.Administrator)) return true;

        var permissions = user.FindAll("Permission")
            .Select(claim => claim.Value)
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (permissions.Count > 0)
        {
            var separator = permission.IndexOf('.');
            // The module wildcard is the text before the first dot plus ".*", so
            // "sync.conflicts.manage" also matches "sync.*"; with no dot, or a leading dot, only
            // "*" or the exact name matches.
            var module = separator > 0 ? $"{permission[..separator]}.*" : permission;
            return permissions.Contains("*") || permissions.Contains(permission) || permissions.Contains(module);
        }

        return legacyRoles.Any(roles.Contains);
    }
}
