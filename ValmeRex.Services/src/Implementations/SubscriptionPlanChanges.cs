/*
 * Turns a plan change request into updated state on a tenant's subscription. ParseInterval maps a
 * request string to an interval, PriceId picks the plan's Stripe price for that interval, and
 * ApplyAsync repoints the subscription and then copies the plan's tenant-less custom field
 * definitions onto the tenant. Nothing is saved here: the edits and new rows stay in the
 * ServerDbContext change tracker until the caller saves.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>Mutations for changing a tenant's subscription plan and billing interval.</summary>
public static class SubscriptionPlanChanges
{
    /// <summary>Parses the requested billing interval (defaults to monthly).</summary>
    public static SubscriptionBillingInterval ParseInterval(string? billingInterval)
    {
        // Only a case-insensitive "annual" gives Annual, so "ANNUAL" gives Annual while null, ""
        // or "yearly" all fall back to Monthly.
        return string.Equals(billingInterval, "annual", StringComparison.OrdinalIgnoreCase)
            ? SubscriptionBillingInterval.Annual
            : SubscriptionBillingInterval.Monthly;
    }

    /// <summary>The Stripe Price id backing a plan/interval pair.</summary>
    public static string? PriceId(SubscriptionPlan plan, SubscriptionBillingInterval interval)
    {
        // Null comes back when the plan has no price set for that interval.
        return interval == SubscriptionBillingInterval.Annual
            ? plan.StripePriceIdAnnual
            : plan.StripePriceIdMonthly;
    }

    /// <summary>
    /// Switches the subscription to the plan/interval and copies the plan's field templates onto the
    /// tenant. Templates the tenant already defined for the same entity/field are never overwritten.
    /// </summary>
    public static async Task ApplyAsync(
        ServerDbContext context,
        TenantSubscription subscription,
        SubscriptionPlan plan,
        SubscriptionBillingInterval interval,
        CancellationToken cancellationToken)
    {
        subscription.SubscriptionPlanId = plan.Id;
        // The navigation is set alongside the id so the in-memory object points at the new plan.
        subscription.SubscriptionPlan = plan;
        subscription.BillingInterval = interval;
        subscription.ModifiedAt = DateTime.UtcNow;

        await ApplyFieldTemplatesAsync(context, subscription.ClinicTenantId, plan, cancellationToken);
    }

    private static async Task ApplyFieldTemplatesAsync(
        ServerDbContext context,
        Guid tenantId,
        SubscriptionPlan plan,
        CancellationToken cancellationToken)
    {
        // A template is a definition tied to the plan with no tenant.
        var templates = await context.CustomFieldDefinitions
            .Where(d => d.SubscriptionPlanId == plan.Id && d.TenantId == null)
            .ToListAsync(cancellationToken);

        if (templates.Count == 0)
        {
            return;
        }

        // This covers the tenant's definitions from any plan, so fields kept from an earlier plan
        // block a copy too.
        var existing = await context.CustomFieldDefinitions
            .Where(d => d.TenantId == tenantId)
            .Select(d => new { d.EntityType, d.FieldName })
            .ToListAsync(cancellationToken);

        // The tuples compare by value, so a lookup matches on the (EntityType, FieldName) pair.
        var existingKeys = existing
            .Select(f => (f.EntityType, f.FieldName))
            .ToHashSet();

        foreach (var template in templates)
        {
            if (existingKeys.Contains((template.EntityType, template.FieldName)))
            {
                continue;
            }

            // Each copy keeps the plan id but gains a TenantId, so it no longer matches the
            // template query.
            context.CustomFieldDefinitions.Add(new CustomFieldDefinition
            {
                TenantId = tenantId,
                SubscriptionPlanId = plan.Id,
                EntityType = template.EntityType,
                FieldName = template.FieldName,
                FieldLabel = template.FieldLabel,
                FieldType = template.FieldType,
                OptionsJson = template.OptionsJson,
                IsRequired = template.IsRequired,
                DisplayOrder = template.DisplayOrder,
                Section = template.Section,
                IsActive = template.IsActive
            });
        }
    }
}
