/*
 * Holds default permission codes for system role names and seeds them into the database.
 * EnsurePermissionsAsync picks tenant roles whose exact name is in the catalogue and that have no
 * role-permission rows, then finds or creates each code's Permission row. It links that row to the
 * role unless the row is deleted or owned by another tenant, and saves everything in one call.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services;

/// <summary>Default permissions of the system roles.</summary>
public static class ClinicRoleDefaults
{
    public const string Administrator = "Administrator";

    /// <summary>Default catalogue for system roles missing role-permission rows.</summary>
    public static readonly IReadOnlyDictionary<string, string[]> Permissions =
        new Dictionary<string, string[]>
        {
            [Administrator] = ["*"],
            ["Doctor"] = ["patients.view", "examinations.view", "bookings.view", "reports.view", "sync.conflicts.manage"],
            ["Receptionist"] = ["patients.view", "bookings.view", "billing.view", "reports.view", "sync.conflicts.manage"],
            ["Accountant"] = ["billing.view", "reports.view"],
        };

    /// <summary>Every permission a role may receive, including administration delegation.</summary>
    public static readonly IReadOnlyList<string> GrantablePermissions =
    [
        "patients.view",
        "examinations.view",
        "bookings.view",
        "billing.view",
        "reports.view",
        "sync.conflicts.manage",
        "administration.manage",
    ];

    /// <summary>
    /// Gives tenant system roles that have no role-permission rows yet their
    /// default permissions, creating any permission rows that are missing.
    /// </summary>
    public static async Task EnsurePermissionsAsync(ClinicDbContext context, IEnumerable<Role>? roles = null,
        CancellationToken cancellationToken = default)
    {
        // Roles passed in are used as given; only the loaded set is filtered to system,
        // non-deleted roles, across all tenants because query filters are skipped.
        var systemRoles = roles?.ToList() ?? await context.Roles.IgnoreQueryFilters()
            .Where(r => r.IsSystem && !r.IsDeleted).ToListAsync(cancellationToken);
        var configuredRoleIds = await context.RolePermissions.IgnoreQueryFilters()
            .Select(rp => rp.RoleId).Distinct().ToListAsync(cancellationToken);
        // A role with even one existing row is left alone, so defaults never add to a partly
        // configured role.
        var pendingRoles = systemRoles.Where(r =>
            r.TenantId.HasValue && Permissions.ContainsKey(r.Name) && !configuredRoleIds.Contains(r.Id)).ToList();
        if (pendingRoles.Count == 0) return;

        var allPermissions = await context.Permissions.IgnoreQueryFilters().ToListAsync(cancellationToken);
        foreach (var role in pendingRoles)
        {
            foreach (var code in Permissions[role.Name])
            {
                // Matches the code exactly, across every tenant; a usable match wins over the first one.
                var permission = allPermissions.FirstOrDefault(p => p.Code == code && !p.IsDeleted
                        && (p.TenantId == null || p.TenantId == role.TenantId))
                    ?? allPermissions.FirstOrDefault(p => p.Code == code);
                if (permission is null)
                {
                    // The module is the text before the first dot, so "sync.conflicts.manage" gets
                    // module "sync".
                    permission = new Permission { Code = code, Name = code, Module = code.Split('.')[0] };
                    context.Permissions.Add(permission);
                    // Adding it to the list lets a later role that asks for the same code reuse
                    // this row instead of creating another.
                    allPermissions.Add(permission);
                }

                // A match from the fallback lookup may be deleted or belong to another tenant;
                // that code is then skipped for this role rather than linked.
                if (permission.IsDeleted || (permission.TenantId is { } permissionTenantId && permissionTenantId != role.TenantId))
                    continue;

                context.RolePermissions.Add(new RolePermission
                {
                    TenantId = role.TenantId,
                    RoleId = role.Id,
                    PermissionId = permission.Id,
                });
            }
        }

        await context.SaveChangesAsync(cancellationToken);
    }
}
