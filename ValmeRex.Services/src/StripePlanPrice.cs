using ValmeRex.Data.Models;

namespace ValmeRex.Services;

/// <summary>
/// One plan's pricing for the admin UI — what a tenant is about to be charged.
/// </summary>
public sealed record StripePlanPrice(
    string PlanCode,
    string PlanName,
    SubscriptionBillingInterval Interval,
    long UnitAmount,
    string Currency,
    string CurrentPriceId);
