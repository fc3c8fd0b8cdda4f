/*
 * Two platform-level views of a clinic tenant. PlatformClinicDetailDto nests the whole
 * TenantSubscriptionDto. PlatformClinicSummaryDto flattens a few subscription fields into nullable
 * columns for a list.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class PlatformClinicDetailDto
{
    public DateTime CreatedAt { get; set; }
    public string? Description { get; set; }
    public bool IsActive { get; set; }
    public string Key { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, so a tenant can be returned with no subscription.
    /// </summary>
    public TenantSubscriptionDto? Subscription { get; set; }
    public Guid TenantId { get; set; }
    public int UserCount { get; set; }
}

public class PlatformClinicSummaryDto
{
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// These subscription columns are nullable, so a clinic with no subscription can still appear
    /// in the list.
    /// </summary>
    public DateTime? CurrentPeriodEnd { get; set; }
    public bool IsActive { get; set; }
    public string Key { get; set; } = string.Empty;
    public decimal? MonthlyPrice { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? SubscriptionPlanName { get; set; }
    public SubscriptionStatus? SubscriptionStatus { get; set; }
    public Guid TenantId { get; set; }
    public DateTime? TrialEndsAt { get; set; }
    public int UserCount { get; set; }
}
