using System.Text.Json;
using ValmeRex.Data.Models;

namespace ValmeRex.Services;

/// <summary>
/// Lifecycle rules for tenant add-ons.
/// </summary>
public static class AddOnRules
{
    /// <summary>How long a past-due paid add-on keeps its modules before being suspended.</summary>
    public static readonly TimeSpan PastDueGrace = TimeSpan.FromDays(7);

    /// <summary>Extra time a paid add-on keeps its modules after its current period has ended.</summary>
    public static readonly TimeSpan RenewalGrace = TimeSpan.FromDays(3);

    /// <summary>Whether this add-on should currently grant its modules.</summary>
    public static bool IsActive(TenantAddOn addOn, DateTime utcNow) =>
        !addOn.IsDeleted && addOn.Status switch
        {
            AddOnStatus.Trialing or AddOnStatus.Active => addOn.CurrentPeriodEnd is null
                                                          || addOn.CurrentPeriodEnd + (addOn.Source == AddOnSource.Stripe ? RenewalGrace : TimeSpan.Zero) > utcNow,
            AddOnStatus.PastDue => addOn.PastDueSince is { } since && since + PastDueGrace > utcNow,
            _ => false,
        };

    /// <summary>Modules a product grants; robust against a damaged catalogue (empty).</summary>
    public static string[] Modules(AddOnProduct? product)
    {
        if (string.IsNullOrWhiteSpace(product?.ModulesJson))
        {
            return Array.Empty<string>();
        }

        try
        {
            return JsonSerializer.Deserialize<string[]>(product.ModulesJson) ?? Array.Empty<string>();
        }
        catch (JsonException)
        {
            return Array.Empty<string>();
        }
    }
}
