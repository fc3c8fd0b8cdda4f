namespace ValmeRex.Services;

/// <summary>
/// One plan's set of Stripe Price IDs, as the hosted Stripe Checkout and billing portal consume it.
/// </summary>
public sealed record StripePortalPlan(string PlanCode, IReadOnlyList<string> PriceIds);
