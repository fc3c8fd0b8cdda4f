/*
 * Reads tenants from the clinic database as TenantDto projections and creates new tenants with
 * their starting data. Creation trims the input, validates it, and checks that the creator is an
 * active, non-deleted user with a verified email. It then runs CreateTenantWithTrialAsync inside
 * the context's execution strategy. On relational providers, one serializable transaction is
 * shared by the clinic and server contexts, so the tenant rows and the trial subscription commit
 * or roll back together. Rejected input returns null, while exceptions clear both change trackers
 * and are rethrown.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using ValmeRex.Data.Tenancy;
using Microsoft.EntityFrameworkCore.Storage;

namespace ValmeRex.Services.Implementations;

public class TenantService : ITenantService
{
    /// <summary>
    /// Seeded as system roles for every new tenant; the "Administrator" entry must stay, because
    /// the creator's UserRole dereferences adminRole with a null-forgiving operator.
    /// </summary>
    private static readonly (string Name, string Description)[] DefaultRoles =
    [
        ("Administrator", "Clinic owner / administrator"),
        ("Doctor", "Medical staff with examination access"),
        ("Receptionist", "Front desk staff with booking and patient access"),
        ("Accountant", "Financial staff with billing access"),
    ];

    private readonly ClinicDbContext _context;
    private readonly TenantAccessor _tenantAccessor;
    private readonly ServerDbContext _serverContext;

    /// <summary>
    /// Kept as an expression so EF Core can translate the projection into SQL; subscription fields
    /// such as RequiresSetup keep their defaults here.
    /// </summary>
    private static readonly System.Linq.Expressions.Expression<Func<Tenant, TenantDto>> MapTenant = tenant => new TenantDto
    {
        Id = tenant.Id,
        Key = tenant.Key,
        Name = tenant.Name,
        Description = tenant.Description,
        IsActive = tenant.IsActive,
    };

    public TenantService(ClinicDbContext context, TenantAccessor tenantAccessor, ServerDbContext serverContext)
    {
        _context = context;
        _tenantAccessor = tenantAccessor;
        _serverContext = serverContext;
    }

    public async Task<List<TenantDto>> GetTenantsAsync(bool includeInactive = false)
    {
        var query = _context.Tenants.AsQueryable();
        if (!includeInactive)
            query = query.Where(t => t.IsActive);

        // Inactive tenants are dropped unless includeInactive is true, and results come back
        // sorted by name.
        return await query.OrderBy(t => t.Name).Select(MapTenant).ToListAsync();
    }

    /// <summary>
    /// The argument is compared as given, while CreateTenantAsync stores keys trimmed and
    /// lower-cased.
    /// </summary>
    public async Task<TenantDto?> GetTenantByKeyAsync(string tenantKey)
    {
        return await _context.Tenants
            .Where(t => t.Key == tenantKey)
            .Select(MapTenant)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// A set tenant ID wins over the key: if the ID matches no row, the result is null and the key
    /// is not tried.
    /// </summary>
    public async Task<TenantDto?> GetCurrentTenantAsync()
    {
        if (_tenantAccessor.CurrentTenantId.HasValue)
        {
            return await _context.Tenants
                .Where(t => t.Id == _tenantAccessor.CurrentTenantId.Value)
                .Select(MapTenant)
                .FirstOrDefaultAsync();
        }

        if (!string.IsNullOrWhiteSpace(_tenantAccessor.CurrentTenantKey))
            return await GetTenantByKeyAsync(_tenantAccessor.CurrentTenantKey);

        return null;
    }

    public async Task<TenantDto?> CreateTenantAsync(TenantCreateDto dto, Guid creatorUserId)
    {
        // Normalising before validation means the validator checks the exact values that get
        // stored; a null key or name becomes an empty string.
        dto.Key = dto.Key?.Trim().ToLowerInvariant() ?? string.Empty;
        dto.Name = dto.Name?.Trim() ?? string.Empty;
        dto.Description = dto.Description?.Trim();

        var validationResults = new List<ValidationResult>();
        if (!Validator.TryValidateObject(dto, new ValidationContext(dto), validationResults, validateAllProperties: true))
            return null;

        // Global query filters are bypassed, so only the explicit IsActive and IsDeleted
        // conditions decide whether the creator qualifies.
        var creator = await _context.AppUsers
            .IgnoreQueryFilters()
            .AnyAsync(u => u.Id == creatorUserId && u.IsActive && !u.IsDeleted);
        if (!creator)
            return null;
        var creatorEmailVerified = await AccountEmailVerificationQueries.HasVerifiedEmailAsync(_context, creatorUserId);
        if (!creatorEmailVerified)
            return null;

        // The whole transaction runs inside the strategy, so a retrying strategy replays all steps
        // as one unit.
        return await _context.Database.CreateExecutionStrategy().ExecuteAsync(async () =>
        {
            // Non-relational providers get no transaction, and the two SaveChanges calls then
            // commit independently.
            await using var transaction = _context.Database.IsRelational()
                ? await _context.Database.BeginTransactionAsync(IsolationLevel.Serializable)
                : null;
            if (transaction is not null)
            {
                // contextOwnsConnection is false so the server context never closes the clinic
                // context's connection.
                _serverContext.Database.SetDbConnection(_context.Database.GetDbConnection(), contextOwnsConnection: false);
                await _serverContext.Database.UseTransactionAsync(transaction.GetDbTransaction());
            }
            try
            {
                var result = await CreateTenantWithTrialAsync(dto, creatorUserId);
                if (transaction is not null)
                    await transaction.CommitAsync();
                return result;
            }
            catch
            {
                // Clearing both trackers stops a retried attempt from saving the entities added by
                // the failed one again.
                _context.ChangeTracker.Clear();
                _serverContext.ChangeTracker.Clear();
                throw;
            }
            finally
            {
                // Detaches the server context from the transaction before the await-using disposes
                // it.
                if (transaction is not null)
                    await _serverContext.Database.UseTransactionAsync(null);
            }
        });
    }

    private async Task<TenantDto?> CreateTenantWithTrialAsync(TenantCreateDto dto, Guid creatorUserId)
    {
        var tenantKey = dto.Key;
        // Deleted or filtered tenants also count as duplicates; under the serializable
        // transaction, a concurrent creation of the same key cannot slip in between this check and
        // the insert.
        if (await _context.Tenants.IgnoreQueryFilters().AnyAsync(t => t.Key == tenantKey))
            return null;

        var tenant = new Tenant
        {
            Id = Guid.NewGuid(),
            Key = tenantKey,
            Name = dto.Name.Trim(),
            Description = dto.Description?.Trim(),
            IsActive = true,
            CreatedAt = DateTime.UtcNow,
        };
        _context.Tenants.Add(tenant);

        Role? adminRole = null;
        var tenantRoles = new List<Role>();
        foreach (var (name, description) in DefaultRoles)
        {
            var role = new Role 
            { 
                Id = Guid.NewGuid(), 
                TenantId = tenant.Id,
                Name = name, 
                Description = description, 
                IsSystem = true 
            };
            if (name == "Administrator") adminRole = role;
            _context.Roles.Add(role);
            tenantRoles.Add(role);
        }
        // Each numbering counter starts at "0" with its own prefix and a padding of 6.
        _context.EnumerationFactories.AddRange(
            new EnumerationFactory { Id = Guid.NewGuid(), TenantId = tenant.Id, Key = "PatientCode",      CurrentValue = "0", Prefix = "P",   Padding = 6 },
            new EnumerationFactory { Id = Guid.NewGuid(), TenantId = tenant.Id, Key = "InvoiceNumber",    CurrentValue = "0", Prefix = "INV", Padding = 6 },
            new EnumerationFactory { Id = Guid.NewGuid(), TenantId = tenant.Id, Key = "PaymentReference", CurrentValue = "0", Prefix = "PAY", Padding = 6 });

        _context.Set<ClinicalRule>().AddRange(ValmeRex.Data.DbContext.LookupDataBootstrapper.BuildDefaultClinicalRules(tenant.Id, false));

        _context.UserRoles.Add(new UserRole
        {
            TenantId = tenant.Id,
            UserId = creatorUserId,
            RoleId = adminRole!.Id,
        });

        _context.Set<UserTenant>().Add(new UserTenant
        {
            TenantId = tenant.Id,
            UserId = creatorUserId,
            MemberTenantId = tenant.Id,
        });

        // The tenant and roles are saved first, so EnsurePermissionsAsync works against persisted
        // roles.
        await _context.SaveChangesAsync();
        await ClinicRoleDefaults.EnsurePermissionsAsync(_context, tenantRoles);

        // One trial plan with a fixed ID is shared by all tenants; it is created inactive only
        // when it does not exist yet.
        var plan = await _serverContext.SubscriptionPlans
            .IgnoreQueryFilters()
            .FirstOrDefaultAsync(p => p.Id == SignupDefaults.TrialPlanId);
        if (plan is null)
        {
            plan = new SubscriptionPlan
            {
                Id = SignupDefaults.TrialPlanId,
                Code = "signup-trial",
                Name = "14-day free trial",
                Description = "Automatically assigned to newly created clinics.",
                IsActive = false,
            };
            _serverContext.SubscriptionPlans.Add(plan);
        }

        // The trial lasts 14 days from now in UTC, and the same instant is used for both
        // TrialEndsAt and CurrentPeriodEnd.
        var trialEnd = DateTime.UtcNow.AddDays(14);
        _serverContext.TenantSubscriptions.Add(new TenantSubscription
        {
            ClinicTenantId = tenant.Id,
            SubscriptionPlanId = plan.Id,
            Status = SubscriptionStatus.Trialing,
            TrialEndsAt = trialEnd,
            CurrentPeriodEnd = trialEnd,
            CreatedAt = DateTime.UtcNow,
        });
        await _serverContext.SaveChangesAsync();

        // Built by hand instead of through MapTenant so the caller also gets the trial expiry and
        // the setup and eligibility flags.
        return new TenantDto
        {
            Id = tenant.Id,
            Key = tenant.Key,
            Name = tenant.Name,
            Description = tenant.Description,
            IsActive = true,
            IsSubscriptionEligible = true,
            RequiresSetup = true,
            SubscriptionAccessExpiresAt = trialEnd,
        };
    }
}
