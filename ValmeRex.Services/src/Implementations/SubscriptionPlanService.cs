/*
 * Manages the subscription plan catalog and each plan's custom-field templates in the server
 * database, and mirrors paid plans to Stripe. Every public method runs its work inside a try block
 * and turns any exception into a failed OperationResult carrying the exception message, so callers
 * never see a thrown error. Reads skip soft-deleted plans. Plan deletion only sets a flag, and it
 * is refused while subscriptions or templates still point at the plan. PublishToStripeAsync reads
 * the eligible plans, obtains Stripe Price ids through the billing gateway, writes them back row
 * by row, then sends the collected ids as the portal configuration.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// SaaS subscription plan catalog (the ServerDb is the source of truth).
/// <see cref="PublishToStripeAsync"/> creates/repairs the mirrored Stripe Price objects AND
/// refreshes the Customer Portal plan-switcher configuration.
/// </summary>
public class SubscriptionPlanService : ISubscriptionPlanService
{
    private readonly ServerDbContext _context;
    private readonly IBillingGatewayService _billingGateway;
    /// <summary>
    /// Read once from IOptions in the constructor, so a SecretKey change after this instance is
    /// built is not seen by it.
    /// </summary>
    private readonly StripeOptions _stripeOptions;

    public SubscriptionPlanService(ServerDbContext context, IBillingGatewayService billingGateway, IOptions<StripeOptions> stripeOptions)
    {
        _context = context;
        _billingGateway = billingGateway;
        _stripeOptions = stripeOptions.Value;
    }

    public async Task<OperationResult<IEnumerable<SubscriptionPlanDto>>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // The list is materialized first, and the DTOs are mapped lazily from that in-memory
            // list when the caller enumerates the result.
            var plans = await _context.SubscriptionPlans
                .Where(p => !p.IsDeleted)
                .OrderBy(p => p.SortOrder)
                .ThenBy(p => p.Name)
                .ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<SubscriptionPlanDto>>.Success(plans.Select(MapToDto));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<SubscriptionPlanDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<SubscriptionPlanDto>> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // A soft-deleted plan is treated the same as a missing one and yields a not-found
            // error.
            var plan = await _context.SubscriptionPlans.FirstOrDefaultAsync(p => p.Id == id && !p.IsDeleted, cancellationToken);
            if (plan is null) { var r = new OperationResult<SubscriptionPlanDto>(); r.AddNotFoundError("SubscriptionPlan"); return r; }
            return OperationResult<SubscriptionPlanDto>.Success(MapToDto(plan));
        }
        catch (Exception ex) { return OperationResult<SubscriptionPlanDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<SubscriptionPlanDto>> CreateAsync(SubscriptionPlanDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // Code uniqueness is checked only against plans that are not deleted, so a
            // soft-deleted plan does not block reuse of its code.
            if (await _context.SubscriptionPlans.AnyAsync(p => p.Code == dto.Code && !p.IsDeleted, cancellationToken))
            {
                var exists = new OperationResult<SubscriptionPlanDto>();
                exists.AddAlreadyExistsError("Plan code");
                return exists;
            }

            // A blank or whitespace currency falls back to "usd". A null EnabledModules is stored
            // as a null column rather than as the JSON "null".
            var entity = new SubscriptionPlan
            {
                Code = dto.Code,
                Name = dto.Name,
                Description = dto.Description,
                MonthlyPrice = dto.MonthlyPrice,
                AnnualPrice = dto.AnnualPrice,
                Currency = string.IsNullOrWhiteSpace(dto.Currency) ? "usd" : dto.Currency,
                MaxUsers = dto.MaxUsers,
                MaxPatients = dto.MaxPatients,
                StripePriceIdMonthly = dto.StripePriceIdMonthly,
                StripePriceIdAnnual = dto.StripePriceIdAnnual,
                IsActive = dto.IsActive,
                SortOrder = dto.SortOrder,
                EnabledModulesJson = dto.EnabledModules is not null ? JsonSerializer.Serialize(dto.EnabledModules) : null
            };
            _context.SubscriptionPlans.Add(entity);
            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult<SubscriptionPlanDto>.Success(MapToDto(entity));
        }
        catch (Exception ex) { return OperationResult<SubscriptionPlanDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<SubscriptionPlanDto>> UpdateAsync(Guid id, SubscriptionPlanDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _context.SubscriptionPlans.FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
            if (entity is null) { var r = new OperationResult<SubscriptionPlanDto>(); r.AddNotFoundError("SubscriptionPlan"); return r; }

            // Code is never copied from the DTO, so a plan's code is fixed once it is created.
            // Every other field is overwritten, including the Stripe price ids, which become null
            // if the DTO leaves them null.
            entity.Name = dto.Name;
            entity.Description = dto.Description;
            entity.MonthlyPrice = dto.MonthlyPrice;
            entity.AnnualPrice = dto.AnnualPrice;
            // Unlike CreateAsync, a blank currency keeps the stored value instead of resetting it
            // to "usd".
            entity.Currency = string.IsNullOrWhiteSpace(dto.Currency) ? entity.Currency : dto.Currency;
            entity.MaxUsers = dto.MaxUsers;
            entity.MaxPatients = dto.MaxPatients;
            entity.StripePriceIdMonthly = dto.StripePriceIdMonthly;
            entity.StripePriceIdAnnual = dto.StripePriceIdAnnual;
            entity.IsActive = dto.IsActive;
            entity.SortOrder = dto.SortOrder;
            entity.EnabledModulesJson = dto.EnabledModules is not null ? JsonSerializer.Serialize(dto.EnabledModules) : null;
            entity.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult<SubscriptionPlanDto>.Success(MapToDto(entity));
        }
        catch (Exception ex) { return OperationResult<SubscriptionPlanDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _context.SubscriptionPlans.FirstOrDefaultAsync(p => p.Id == id, cancellationToken);
            if (entity is null) { var r = new OperationResult(); r.AddNotFoundError("SubscriptionPlan"); return r; }
            // Any subscription row that references the plan blocks deletion, whatever its state,
            // and the plan is left untouched.
            if (await _context.TenantSubscriptions.AnyAsync(s => s.SubscriptionPlanId == id, cancellationToken))
                return OperationResult.Failure("Cannot delete a plan with active clinic subscriptions.");
            // Only plan-level templates, those with a null TenantId, block deletion. Both checks
            // run before the flag is set, so a refused delete changes nothing.
            if (await _context.CustomFieldDefinitions.AnyAsync(d => d.SubscriptionPlanId == id && d.TenantId == null, cancellationToken))
                return OperationResult.Failure("Cannot delete a plan with field templates. Delete its field templates first.");
            // This is a soft delete. The row stays so existing references remain valid, and
            // queries filter on IsDeleted.
            entity.IsDeleted = true;
            entity.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Creates/repairs the mirrored Stripe Prices for every active paid plan (stamping the ids
    /// back onto the row) and refreshes the portal switcher configuration.
    /// </summary>
    public async Task<OperationResult<int>> PublishToStripeAsync(CancellationToken cancellationToken = default)
    {
        // This check happens before any database access, so an unconfigured key returns a failure
        // without reading or changing any plan.
        if (string.IsNullOrWhiteSpace(_stripeOptions.SecretKey))
        {
            return OperationResult<int>.Failure("Stripe isn't configured. Set Stripe:SecretKey first.");
        }

        try
        {
            // Active paid plans only; plans billed through Paymob get no Stripe Prices
            // or portal switcher entry.
            var plans = (await _context.SubscriptionPlans
                    .Where(p => !p.IsDeleted && p.IsActive && p.Code != "signup-trial" && p.MonthlyPrice > 0)
                    .OrderBy(p => p.SortOrder)
                    .ThenBy(p => p.Name)
                    .ToListAsync(cancellationToken))
                .Where(p => !PaymobBillingService.Collects(p)).ToList();

            // Built up in the same SortOrder and Name order as the plans, then sent to the gateway
            // in a single call after the loop.
            var portalPlans = new List<StripePortalPlan>();
            foreach (var plan in plans)
            {
                // The stored id is passed in with the price details, and whatever id the gateway
                // returns replaces the stored one on the tracked entity.
                plan.StripePriceIdMonthly = await _billingGateway.EnsurePlanPriceAsync(
                    new StripePlanPrice(
                        plan.Code,
                        plan.Name,
                        SubscriptionBillingInterval.Monthly,
                        MinorUnits(plan.MonthlyPrice),
                        plan.Currency,
                        plan.StripePriceIdMonthly),
                    cancellationToken);

                // A plan with no annual price, zero or less, gets its stored annual id cleared to
                // null instead of being sent to the gateway.
                plan.StripePriceIdAnnual = plan.AnnualPrice > 0m
                    ? await _billingGateway.EnsurePlanPriceAsync(
                        new StripePlanPrice(
                            plan.Code,
                            plan.Name,
                            SubscriptionBillingInterval.Annual,
                            MinorUnits(plan.AnnualPrice),
                            plan.Currency,
                            plan.StripePriceIdAnnual),
                        cancellationToken)
                    : null;

                plan.ModifiedAt = DateTime.UtcNow;
                // Saving inside the loop keeps the ids already returned for earlier plans if a
                // later gateway call throws. In that case the portal configuration is not
                // published.
                await _context.SaveChangesAsync(cancellationToken);
                // OfType<string> drops a null annual id, so each portal entry lists one or two
                // price ids.
                portalPlans.Add(new StripePortalPlan(
                    plan.Code,
                    new[] { plan.StripePriceIdMonthly, plan.StripePriceIdAnnual }
                        .OfType<string>()
                        .ToList()));
            }

            await _billingGateway.PublishPortalConfigurationAsync(portalPlans, cancellationToken);
            // The count is the number of plans left after both filters, and each of them was sent
            // to the gateway.
            return OperationResult<int>.Success(plans.Count);
        }
        catch (Exception ex) { return OperationResult<int>.Failure(ex.Message); }
    }

    /// <summary>
    /// Converts a decimal amount to whole hundredths. For example, 12.34 becomes 1234, and 19.995
    /// becomes 1999.5, which rounds away from zero to 2000.
    /// </summary>
    private static long MinorUnits(decimal amount) =>
        (long)Math.Round(amount * 100m, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Returns the plan-level templates, those with a null TenantId. The plan's existence is not
    /// checked, so an unknown or deleted plan id simply yields an empty list.
    /// </summary>
    public async Task<OperationResult<IEnumerable<CustomFieldDefinitionDto>>> GetFieldTemplatesAsync(
        Guid planId,
        CustomFieldEntityType? entityType = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var query = _context.CustomFieldDefinitions
                .Where(d => d.SubscriptionPlanId == planId && d.TenantId == null);
            // When entityType is null, no extra filter is added and templates for every entity
            // type are returned.
            if (entityType.HasValue)
            {
                query = query.Where(d => d.EntityType == entityType.Value);
            }

            // Sorted by entity type, then section, then display order, so templates come out
            // grouped the way a form would lay them out.
            var templates = await query
                .OrderBy(d => d.EntityType)
                .ThenBy(d => d.Section)
                .ThenBy(d => d.DisplayOrder)
                .ToListAsync(cancellationToken);
            return OperationResult<IEnumerable<CustomFieldDefinitionDto>>.Success(
                templates.Select(MapFieldTemplateToDto));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<CustomFieldDefinitionDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<CustomFieldDefinitionDto>> SaveFieldTemplateAsync(
        Guid planId,
        CustomFieldDefinitionCreateUpdateDto dto,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Saving requires a plan that exists and is not soft-deleted. Reads do not have this
            // requirement.
            var planExists = await _context.SubscriptionPlans
                .AnyAsync(p => p.Id == planId && !p.IsDeleted, cancellationToken);
            if (!planExists)
            {
                var notFound = new OperationResult<CustomFieldDefinitionDto>();
                notFound.AddNotFoundError("SubscriptionPlan");
                return notFound;
            }

            CustomFieldDefinition entity;
            // A missing id or Guid.Empty means create. Any other id means update an existing
            // template.
            if (dto.Id.HasValue && dto.Id.Value != Guid.Empty)
            {
                // The template must belong to this plan and have no tenant. An id that matches
                // some other definition is treated as not found.
                var existing = await _context.CustomFieldDefinitions.FirstOrDefaultAsync(
                    d => d.Id == dto.Id.Value && d.SubscriptionPlanId == planId && d.TenantId == null,
                    cancellationToken);
                // The thrown exception is caught by the outer handler and returned as a failure
                // with the message "Field template not found."
                entity = existing ?? throw new InvalidOperationException("Field template not found.");
            }
            else
            {
                // Duplicates are detected by the pair of entity type and field name within the
                // plan. The same field name can exist for a different entity type.
                var duplicate = await _context.CustomFieldDefinitions.AnyAsync(
                    d => d.SubscriptionPlanId == planId && d.TenantId == null
                         && d.EntityType == dto.EntityType && d.FieldName == dto.FieldName,
                    cancellationToken);
                if (duplicate)
                {
                    return OperationResult<CustomFieldDefinitionDto>.Failure(
                        $"A field template '{dto.FieldName}' already exists on this plan for {dto.EntityType}.");
                }

                entity = new CustomFieldDefinition { SubscriptionPlanId = planId, TenantId = null };
                // The entity is added while still mostly empty. The context tracks it, so the
                // field values assigned below are included when SaveChangesAsync runs.
                _context.CustomFieldDefinitions.Add(entity);
            }

            entity.EntityType = dto.EntityType;
            entity.FieldName = dto.FieldName;
            entity.FieldLabel = dto.FieldLabel;
            entity.FieldType = dto.FieldType;
            // A null Options value is stored as a null column, and MapFieldTemplateToDto turns it
            // back into null.
            entity.OptionsJson = dto.Options is not null ? JsonSerializer.Serialize(dto.Options) : null;
            entity.IsRequired = dto.IsRequired;
            entity.DisplayOrder = dto.DisplayOrder;
            entity.Section = dto.Section;
            entity.IsActive = dto.IsActive;

            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult<CustomFieldDefinitionDto>.Success(MapFieldTemplateToDto(entity));
        }
        catch (Exception ex) { return OperationResult<CustomFieldDefinitionDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteFieldTemplateAsync(Guid templateId, CancellationToken cancellationToken = default)
    {
        try
        {
            // The lookup is by id and a null TenantId only, so a template of any plan can be
            // removed here. Tenant-owned definitions are never matched.
            var entity = await _context.CustomFieldDefinitions
                .FirstOrDefaultAsync(d => d.Id == templateId && d.TenantId == null, cancellationToken);
            if (entity is null)
            {
                return OperationResult.Failure("Field template not found.");
            }

            // This is a hard delete, unlike plan deletion, and the row is removed from the
            // database.
            _context.CustomFieldDefinitions.Remove(entity);
            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// EnabledModules goes through DeserializeModules, so a malformed JSON column comes back as
    /// null instead of causing the read to fail.
    /// </summary>
    private static SubscriptionPlanDto MapToDto(SubscriptionPlan p) => new()
    {
        Id = p.Id,
        Code = p.Code,
        Name = p.Name,
        Description = p.Description,
        MonthlyPrice = p.MonthlyPrice,
        AnnualPrice = p.AnnualPrice,
        Currency = p.Currency,
        MaxUsers = p.MaxUsers,
        MaxPatients = p.MaxPatients,
        StripePriceIdMonthly = p.StripePriceIdMonthly,
        StripePriceIdAnnual = p.StripePriceIdAnnual,
        IsActive = p.IsActive,
        SortOrder = p.SortOrder,
        EnabledModules = DeserializeModules(p.EnabledModulesJson)
    };

    private static CustomFieldDefinitionDto MapFieldTemplateToDto(CustomFieldDefinition d) => new()
    {
        Id = d.Id,
        EntityType = d.EntityType,
        FieldName = d.FieldName,
        FieldLabel = d.FieldLabel,
        FieldType = d.FieldType,
        Options = DeserializeOptions(d.OptionsJson),
        IsRequired = d.IsRequired,
        DisplayOrder = d.DisplayOrder,
        Section = d.Section,
        IsActive = d.IsActive,
        SubscriptionPlanId = d.SubscriptionPlanId
    };

    /// <summary>
    /// A blank or whitespace string returns null without parsing. A value that is not a valid JSON
    /// string array also returns null, because the exception is swallowed.
    /// </summary>
    private static string[]? DeserializeModules(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return null;
        try { return JsonSerializer.Deserialize<string[]>(json); }
        catch { return null; }
    }

    /// <summary>
    /// Follows the same rules as DeserializeModules, applied to the options column of a field
    /// template.
    /// </summary>
    private static string[]? DeserializeOptions(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return null;
        try { return JsonSerializer.Deserialize<string[]>(json); }
        catch { return null; }
    }
}
