using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Interfaces;
/// <summary>
/// Company-level subscription lifecycle for a tenant: plan assignment, trials
/// and cancellation.
///
/// Scoped to the CALLER's tenant via <c>ITenantContextAccessor</c>; it never
/// trusts a tenant id from a caller. Money mirrors are reconciled elsewhere by
/// <c>IProviderSubscriptionSyncService</c> from the provider's signed webhooks
/// — this service triggers a checkout but never marks a subscription Active on
/// its own.
///
/// Expired/canceled/unpaid subscriptions lock the workspace (read-only), they
/// do NOT delete data. Reactivation via <see cref="ReactivateAsync"/> is the
/// single way back.
/// </summary>
public interface ITenantSubscriptionService
{
    /// <summary>
    /// This constant sits on the interface so the service and its callers share one grace rule.
    /// Past-due access lasts until the current period end plus this many days. For example, a
    /// period ending on day 30 stays open through day 37, and after that GetAccessStatusAsync
    /// blocks access. Zero would give no grace past the period end. Because it is a const, the
    /// value is copied into calling assemblies at compile time, so changing it means rebuilding
    /// them too.
    /// </summary>
    public const int PastDueGraceDays = 7;

    /// <summary>
    /// The tenant's subscription mirror, or null when it has none (e.g. a
    /// brand-new workspace still in its first-60-days grace).
    /// </summary>
    Task<OperationResult<TenantSubscriptionDto?>> GetByTenantIdAsync(Guid tenantId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Starts a checkout for a new plan and returns the provider's hosted
    /// checkout URL. The actual Status/CurrentPeriod mirror is NOT updated
    /// here — that happens when the provider confirms payment through the
    /// signed webhook.
    /// </summary>
    Task<OperationResult<string>> AssignPlanAsync(
        Guid tenantId,
        Guid subscriptionPlanId,
        string billingInterval,
        string successUrl,
        string cancelUrl,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Requests cancellation through the provider, then mirrors the result
    /// locally (Canceled now, or scheduled for the period end when
    /// <paramref name="atPeriodEnd"/> is true).
    /// </summary>
    Task<OperationResult> CancelAsync(Guid tenantId, bool atPeriodEnd = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// Reactivates a Canceled/PastDue/Unpaid subscription by re-assigning the
    /// plan it was last known to be on.
    /// </summary>
    Task<OperationResult> ReactivateAsync(Guid tenantId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Extends a tenant's trial by an admin-chosen amount. Affects ONLY the
    /// tenant's own mirror/snapshot — never another tenant.
    /// </summary>
    Task<OperationResult> ExtendTrialAsync(Guid tenantId, DateTime trialEndsAt, CancellationToken cancellationToken = default);

    /// <summary>
    /// Mirrors the tenant's billing invoices, newest first. Never includes
    /// payment-method tokens or provider secrets (the same safe-shape rule as
    /// <c>TenantBillingSnapshot</c>).
    /// </summary>
    Task<OperationResult<IEnumerable<SubscriptionInvoiceDto>>> GetInvoicesAsync(Guid tenantId, CancellationToken cancellationToken = default);

    /// <summary>
    /// A current point-in-time access decision for the caller's tenant —
    /// localized UI text, never mixed with the middleware's HTTP 403 path.
    /// Past-due gets a short grace window ending at the current period end
    /// plus <see cref="PastDueGraceDays"/>; once that lapses access is
    /// blocked outright.
    /// </summary>
    Task<OperationResult<TenantAccessStatusDto>> GetAccessStatusAsync(Guid tenantId, CancellationToken cancellationToken = default);
}
