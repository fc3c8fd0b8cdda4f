/*
 * Gives a read-only, cross-clinic view of the database: a summary list of all clinics, the detail
 * of one clinic, and a list of users with their home clinic and roles. Every method queries
 * through the same injected context and only reads from it. Each method wraps its queries in a
 * try/catch, so any exception, including a cancellation, comes back as a failed OperationResult
 * carrying the exception message instead of being thrown.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class PlatformDirectoryService : IPlatformDirectoryService
{
    /// <summary>
    /// Database context shared by all three queries; the class never writes through it.
    /// </summary>
    private readonly ServerDbContext _context;

    public PlatformDirectoryService(ServerDbContext context)
    {
        _context = context;
    }

    public async Task<OperationResult<IEnumerable<PlatformClinicSummaryDto>>> GetClinicsAsync(
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Ordering by name here fixes the order of the returned list, because the later Select
            // keeps the sequence order.
            var tenants = await _context.Tenants
                .OrderBy(t => t.Name)
                .ToListAsync(cancellationToken);

            // Counts non-deleted users per clinic in one grouped query instead of one count per
            // tenant. Users without a TenantId are excluded, so they never count toward any
            // clinic.
            var userCounts = await _context.AppUsers
                .Where(u => !u.IsDeleted && u.TenantId != null)
                .GroupBy(u => u.TenantId!.Value)
                .Select(g => new { TenantId = g.Key, Count = g.Count() })
                .ToListAsync(cancellationToken);
            // A clinic with no matching users has no entry here and gets UserCount 0 below. A
            // clinic with three non-deleted users gets 3.
            var userCountLookup = userCounts.ToDictionary(x => x.TenantId, x => x.Count);

            var subscriptions = await _context.TenantSubscriptions
                .Include(s => s.SubscriptionPlan)
                .ToListAsync(cancellationToken);
            // ToDictionary throws if two subscriptions share a ClinicTenantId. The catch below
            // then turns that into a failed result for the whole list.
            var subscriptionLookup = subscriptions.ToDictionary(s => s.ClinicTenantId);

            // ToList runs the mapping inside the try block, before the result is returned.
            var result = tenants.Select(t =>
            {
                // When a clinic has no subscription, subscription stays null, so all plan and
                // subscription fields in the DTO come out null.
                subscriptionLookup.TryGetValue(t.Id, out var subscription);

                return new PlatformClinicSummaryDto
                {
                    TenantId = t.Id,
                    Key = t.Key,
                    Name = t.Name,
                    IsActive = t.IsActive,
                    CreatedAt = t.CreatedAt,
                    UserCount = userCountLookup.TryGetValue(t.Id, out var count) ? count : 0,
                    SubscriptionPlanName = subscription?.SubscriptionPlan?.Name,
                    SubscriptionStatus = subscription?.Status,
                    MonthlyPrice = subscription?.SubscriptionPlan?.MonthlyPrice,
                    TrialEndsAt = subscription?.TrialEndsAt,
                    CurrentPeriodEnd = subscription?.CurrentPeriodEnd
                };
            }).ToList();

            return OperationResult<IEnumerable<PlatformClinicSummaryDto>>.Success(result);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<PlatformClinicSummaryDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<PlatformClinicDetailDto>> GetClinicDetailAsync(
        Guid tenantId, CancellationToken cancellationToken = default)
    {
        try
        {
            var tenant = await _context.Tenants
                .FirstOrDefaultAsync(t => t.Id == tenantId, cancellationToken);

            if (tenant == null)
            {
                // A missing clinic yields a not-found error on the result rather than the generic
                // failure path used for exceptions.
                var notFound = new OperationResult<PlatformClinicDetailDto>();
                notFound.AddNotFoundError("Clinic");
                return notFound;
            }

            // Uses the same filter as the grouped count in GetClinicsAsync, so the detail and list
            // views agree on UserCount.
            var userCount = await _context.AppUsers
                .CountAsync(u => !u.IsDeleted && u.TenantId == tenantId, cancellationToken);

            // If several subscriptions match this clinic, FirstOrDefaultAsync takes whichever the
            // database returns first, since no ordering is applied.
            var subscription = await _context.TenantSubscriptions
                .Include(s => s.SubscriptionPlan)
                .FirstOrDefaultAsync(s => s.ClinicTenantId == tenantId, cancellationToken);

            var detail = new PlatformClinicDetailDto
            {
                TenantId = tenant.Id,
                Key = tenant.Key,
                Name = tenant.Name,
                Description = tenant.Description,
                IsActive = tenant.IsActive,
                CreatedAt = tenant.CreatedAt,
                UserCount = userCount,
                Subscription = subscription == null ? null : new TenantSubscriptionDto
                {
                    Id = subscription.Id,
                    ClinicTenantId = subscription.ClinicTenantId,
                    SubscriptionPlanId = subscription.SubscriptionPlanId,
                    SubscriptionPlanName = subscription.SubscriptionPlan?.Name,
                    Status = subscription.Status,
                    StripeCustomerId = subscription.StripeCustomerId,
                    StripeSubscriptionId = subscription.StripeSubscriptionId,
                    TrialEndsAt = subscription.TrialEndsAt,
                    CurrentPeriodEnd = subscription.CurrentPeriodEnd,
                    CanceledAt = subscription.CanceledAt,
                    Notes = subscription.Notes
                }
            };

            return OperationResult<PlatformClinicDetailDto>.Success(detail);
        }
        catch (Exception ex)
        {
            return OperationResult<PlatformClinicDetailDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<PlatformUserSummaryDto>>> GetUsersAsync(
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Only soft-deleted users are left out, so inactive users still appear.
            // The platform view spans every clinic, so the clinics' role filters are bypassed.
            var users = await _context.AppUsers.IgnoreQueryFilters()
                .Where(u => !u.IsDeleted)
                .Include(u => u.UserRoles)
                    .ThenInclude(ur => ur.Role)
                .ToListAsync(cancellationToken);

            // Loads every tenant's name once, so resolving each user's home clinic is an in-memory
            // lookup.
            var tenantNames = await _context.Tenants
                .ToDictionaryAsync(t => t.Id, t => t.Name, cancellationToken);

            var result = users.Select(u => new PlatformUserSummaryDto
            {
                UserId = u.Id,
                Username = u.Username,
                DisplayName = u.DisplayName,
                Email = u.Email,
                HomeTenantId = u.TenantId,
                HomeClinicName = u.TenantId != null && tenantNames.TryGetValue(u.TenantId.Value, out var name)
                    ? name
                    : null,
                Roles = u.UserRoles.Where(ur => ur.Role != null).Select(ur => ur.Role!.Name).ToList(),
                IsActive = u.IsActive,
                IsLockedOut = u.LockoutEnd.HasValue && u.LockoutEnd.Value > DateTime.UtcNow,
                LastLoginAt = u.LastLoginAt
            }).ToList();

            return OperationResult<IEnumerable<PlatformUserSummaryDto>>.Success(result);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<PlatformUserSummaryDto>>.Failure(ex.Message);
        }
    }
}
