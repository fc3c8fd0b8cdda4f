/*
 * Looks up clinics (tenants) and their administrators straight from the database, with the global
 * query filters switched off, so every activity and soft-delete check is written out by hand in
 * each query. FindAdministeredClinicAsync returns the clinic only when the clinic and the user are
 * both active and not deleted, the user is linked to the clinic as a member, and the user holds
 * that clinic's own "Administrator" role. FindOwnerAsync picks the earliest-assigned active
 * administrator. Both methods are static and work on a context the caller supplies.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public static class ClinicAdministrators
{
    /// <summary>
    /// Runs up to four queries in turn and returns null at the first failed check, so a missing
    /// clinic and a non-administrator look the same to the caller.
    /// </summary>
    public static async Task<Tenant?> FindAdministeredClinicAsync(
        ServerDbContext context,
        Guid tenantId,
        Guid userId,
        CancellationToken cancellationToken)
    {
        var tenant = await context.Tenants
            .IgnoreQueryFilters()
            .FirstOrDefaultAsync(
                t => t.Id == tenantId && t.IsActive && !t.IsDeleted,
                cancellationToken);

        if (tenant is null)
        {
            return null;
        }

        // The user check and the membership check share one flag, and the membership query only
        // runs when the user is active and not deleted.
        var access = await context.AppUsers
            .IgnoreQueryFilters()
            .AnyAsync(u => u.Id == userId && u.IsActive && !u.IsDeleted, cancellationToken);

        if (access)
        {
            access = await context.UserTenants
                .IgnoreQueryFilters()
                .AnyAsync(link => link.UserId == userId
                    && link.MemberTenantId == tenantId
                    && !link.IsDeleted, cancellationToken);
        }

        if (!access)
        {
            return null;
        }

        // Both the role assignment and the role itself must belong to this tenant, so an
        // "Administrator" role held in another clinic does not count here.
        var administrator = await context.UserRoles
            .IgnoreQueryFilters()
            .Join(
                context.Roles.IgnoreQueryFilters(),
                userRole => userRole.RoleId,
                role => role.Id,
                (userRole, role) => new { userRole, role })
            .AnyAsync(link => link.userRole.UserId == userId
                && link.userRole.TenantId == tenantId
                && link.role.TenantId == tenantId
                && !link.userRole.IsDeleted
                && !link.role.IsDeleted
                && link.role.Name == "Administrator", cancellationToken);

        return administrator ? tenant : null;
    }

    /// <summary>
    /// The clinic's first active administrator (by the date of the role assignment), who receives
    /// its billing mail; null when it has none.
    /// </summary>
    public static async Task<AppUser?> FindOwnerAsync(
        ServerDbContext context,
        Guid tenantId,
        CancellationToken cancellationToken)
    {
        // Roles are filtered before users are joined, and inactive or deleted users are dropped
        // before ordering, so the next-oldest active administrator is chosen when the first one is
        // disabled. Ties on CreatedAt are left to the database's ordering.
        return await context.UserRoles
            .IgnoreQueryFilters()
            .Where(userRole => userRole.TenantId == tenantId && !userRole.IsDeleted)
            .Join(
                context.Roles.IgnoreQueryFilters(),
                userRole => userRole.RoleId,
                role => role.Id,
                (userRole, role) => new { userRole, role })
            .Where(link => link.role.TenantId == tenantId && !link.role.IsDeleted && link.role.Name == "Administrator")
            .Join(
                context.AppUsers.IgnoreQueryFilters(),
                link => link.userRole.UserId,
                user => user.Id,
                (link, user) => new { link.userRole, user })
            .Where(link => link.user.IsActive && !link.user.IsDeleted)
            .OrderBy(link => link.userRole.CreatedAt)
            .Select(link => link.user)
            .FirstOrDefaultAsync(cancellationToken);
    }
}
