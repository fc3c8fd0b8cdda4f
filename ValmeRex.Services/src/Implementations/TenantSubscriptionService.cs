/*
 * Reads and changes one clinic tenant's subscription row, and turns that row into an
 * allow-or-block access decision. AssignPlanAsync sends EGP plans to the Paymob service and every
 * other plan to a Stripe checkout. For Stripe it first makes sure a local row and a provider
 * customer exist. CancelAsync and ReactivateAsync call the provider before they change the local
 * row, so a provider error leaves the row as it was. GetAccessStatusAsync loads the tenant, checks
 * whether a clinic profile exists, and loads the subscription, then passes them with one captured
 * UTC time to the static Decide method. Every lookup takes the first row matching ClinicTenantId.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// The tenant's subscription mirror in ServerDbContext and the access gate built on it: a trial
/// runs until TrialEndsAt, an active plan until its period end (a Stripe subscription renews
/// through the webhook), past-due gets <see cref="ITenantSubscriptionService.PastDueGraceDays"/>
/// days past the period end, and suspended or canceled subscriptions are blocked.
/// </summary>
public class TenantSubscriptionService : ITenantSubscriptionService
{
    /// <summary>
    /// A workspace with no subscription row at all keeps access this long after it was created.
    /// </summary>
    private static readonly TimeSpan NoSubscriptionGrace = TimeSpan.FromDays(60);

    private readonly ServerDbContext _context;
    private readonly IBillingGatewayService _gateway;
    /// <summary>
    /// Optional dependency. When it isn't supplied, buying an EGP plan returns a failure result
    /// instead of throwing.
    /// </summary>
    private readonly IPaymobBillingService? _paymob;

    public TenantSubscriptionService(
        ServerDbContext context,
        IBillingGatewayService gateway,
        IPaymobBillingService? paymob = null)
    {
        _context = context;
        _gateway = gateway;
        _paymob = paymob;
    }

    public async Task<OperationResult<TenantSubscriptionDto?>> GetByTenantIdAsync(Guid tenantId, CancellationToken cancellationToken = default)
    {
        try
        {
            // Global query filters are bypassed, so soft deletion is excluded by hand. The plan is
            // included so MapToDto can fill in the plan name.
            var subscription = await _context.TenantSubscriptions
                .IgnoreQueryFilters()
                .AsNoTracking()
                .Include(s => s.SubscriptionPlan)
                .FirstOrDefaultAsync(s => s.ClinicTenantId == tenantId && !s.IsDeleted, cancellationToken);

            // A tenant with no subscription row gets a success whose value is null, not a
            // not-found error.
            return OperationResult<TenantSubscriptionDto?>.Success(subscription is null ? null : MapToDto(subscription));
        }
        catch (Exception ex) { return OperationResult<TenantSubscriptionDto?>.Failure(ex.Message); }
    }

    public async Task<OperationResult<string>> AssignPlanAsync(
        Guid tenantId,
        Guid subscriptionPlanId,
        string billingInterval,
        string successUrl,
        string cancelUrl,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // The tenant is tracked here, and only its Name is used later, for the provider
            // customer.
            var tenant = await _context.Tenants
                .IgnoreQueryFilters()
                .FirstOrDefaultAsync(t => t.Id == tenantId && !t.IsDeleted, cancellationToken);
            if (tenant is null)
                return NotFound<string>("Clinic");

            // Unlike the tenant and subscription reads, this plan query keeps the global query
            // filters.
            var plan = await _context.SubscriptionPlans
                .FirstOrDefaultAsync(p => p.Id == subscriptionPlanId && !p.IsDeleted, cancellationToken);
            if (plan is null)
                return NotFound<string>("SubscriptionPlan");

            // EGP plans are prepaid through Paymob, which keeps its own invoice and subscription
            // rows; the subscription only changes when Paymob's signed callback arrives.
            if (PaymobBillingService.Collects(plan))
            {
                if (_paymob is null)
                    return OperationResult<string>.Failure("Paymob isn't available on this server.");
                return await _paymob.StartCheckoutAsync(tenantId, subscriptionPlanId, billingInterval, successUrl, cancellationToken);
            }

            // The parsed interval, not the raw string, is what goes into the checkout metadata
            // below.
            var interval = SubscriptionPlanChanges.ParseInterval(billingInterval);
            var priceId = SubscriptionPlanChanges.PriceId(plan, interval);
            if (string.IsNullOrWhiteSpace(priceId))
                return OperationResult<string>.Failure($"Plan '{plan.Name}' has no Stripe price configured for the {billingInterval} interval.");

            // Tracked, so the new row and the customer id set below are written by the following
            // SaveChangesAsync.
            var subscription = await _context.TenantSubscriptions
                .FirstOrDefaultAsync(s => s.ClinicTenantId == tenantId, cancellationToken);

            // The checkout webhook updates an existing row only, so a clinic without one gets it
            // here. It stays on its current status and plan until Stripe confirms the payment.
            if (subscription is null)
            {
                subscription = new TenantSubscription
                {
                    ClinicTenantId = tenantId,
                    SubscriptionPlanId = plan.Id,
                    Status = SubscriptionStatus.Suspended,
                    CreatedAt = DateTime.UtcNow,
                };
                // Only added to the context here; it is written together with the customer id by
                // the save below.
                _context.TenantSubscriptions.Add(subscription);
            }

            if (string.IsNullOrWhiteSpace(subscription.StripeCustomerId))
            {
                // The owner's email, if an owner is found, is passed to the new provider customer
                // along with the tenant name.
                var owner = await ClinicAdministrators.FindOwnerAsync(_context, tenantId, cancellationToken);
                subscription.StripeCustomerId = await _gateway.CreateCustomerAsync(tenant.Name, owner?.Email!, cancellationToken);
            }
            subscription.ModifiedAt = DateTime.UtcNow;
            // Saved before the session call, so the customer id is kept even if the call fails.
            await _context.SaveChangesAsync(cancellationToken);

            // The session carries the tenant id, plan id and parsed interval as metadata. The
            // local row keeps its status and plan at this point.
            var url = await _gateway.CreateCheckoutSessionAsync(
                subscription.StripeCustomerId!,
                priceId!,
                successUrl,
                cancelUrl,
                new Dictionary<string, string>
                {
                    ["tenantId"] = tenantId.ToString(),
                    ["subscriptionPlanId"] = plan.Id.ToString(),
                    ["billingInterval"] = interval.ToString()
                },
                cancellationToken);

            // The result is the checkout URL the caller redirects to, not a changed subscription.
            return OperationResult<string>.Success(url);
        }
        catch (Exception ex) { return OperationResult<string>.Failure(ex.Message); }
    }

    public async Task<OperationResult> CancelAsync(Guid tenantId, bool atPeriodEnd = false, CancellationToken cancellationToken = default)
    {
        try
        {
            var subscription = await _context.TenantSubscriptions
                .FirstOrDefaultAsync(s => s.ClinicTenantId == tenantId && !s.IsDeleted, cancellationToken);
            if (subscription is null)
                return NotFound("TenantSubscription");

            var now = DateTime.UtcNow;
            // The provider is asked first; if it refuses, nothing is mirrored.
            if (!string.IsNullOrWhiteSpace(subscription.StripeSubscriptionId))
            {
                // If either provider call throws, the catch returns a failure and no local field
                // has been changed or saved.
                if (atPeriodEnd)
                    await _gateway.ScheduleCancellationAsync(subscription.StripeSubscriptionId, cancellationToken);
                else
                    await _gateway.CancelSubscriptionAsync(subscription.StripeSubscriptionId, cancellationToken);
            }

            // A scheduled cancellation keeps the current status, so access continues until Decide
            // sees the period end. For example, an Active row with a Stripe id, CancelAtPeriodEnd
            // set and a period end of yesterday is blocked.
            if (atPeriodEnd)
            {
                subscription.CancelAtPeriodEnd = true;
            }
            else
            {
                // Immediate cancellation clears any earlier schedule, so ReactivateAsync's first
                // branch can no longer match this row.
                subscription.Status = SubscriptionStatus.Canceled;
                subscription.CanceledAt = now;
                subscription.CancelAtPeriodEnd = false;
            }
            subscription.ModifiedAt = now;
            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult> ReactivateAsync(Guid tenantId, CancellationToken cancellationToken = default)
    {
        try
        {
            var subscription = await _context.TenantSubscriptions
                .FirstOrDefaultAsync(s => s.ClinicTenantId == tenantId && !s.IsDeleted, cancellationToken);
            if (subscription is null)
                return NotFound("TenantSubscription");

            // A cancellation that is only scheduled is withdrawn at the provider; the period
            // keeps running.
            if (subscription.CancelAtPeriodEnd && subscription.Status != SubscriptionStatus.Canceled)
            {
                if (!string.IsNullOrWhiteSpace(subscription.StripeSubscriptionId))
                    await _gateway.ReactivateSubscriptionAsync(subscription.StripeSubscriptionId, cancellationToken);
                subscription.CancelAtPeriodEnd = false;
                subscription.ModifiedAt = DateTime.UtcNow;
                await _context.SaveChangesAsync(cancellationToken);
                return OperationResult.Success();
            }

            // An Active or Trialing row with no scheduled cancellation ends here with a failure.
            if (subscription.Status is not (SubscriptionStatus.Canceled or SubscriptionStatus.PastDue or SubscriptionStatus.Suspended))
                return OperationResult.Failure("The subscription is not canceled or unpaid.");

            // A canceled or unpaid subscription comes back only through a new payment on the plan
            // it was last on; the checkout URL is not part of this result, so callers start the
            // checkout through AssignPlanAsync.
            return OperationResult.Failure("Choose the plan again to pay for it and reactivate the subscription.");
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult> ExtendTrialAsync(Guid tenantId, DateTime trialEndsAt, CancellationToken cancellationToken = default)
    {
        try
        {
            var subscription = await _context.TenantSubscriptions
                .FirstOrDefaultAsync(s => s.ClinicTenantId == tenantId && !s.IsDeleted, cancellationToken);
            if (subscription is null)
                return NotFound("TenantSubscription");

            if (subscription.Status != SubscriptionStatus.Trialing)
                return OperationResult.Failure("Only a subscription on trial can have its trial extended.");

            // The value is compared with DateTime.UtcNow, so callers pass it in UTC.
            if (trialEndsAt <= DateTime.UtcNow)
                return OperationResult.Failure("The new trial end must be in the future.");

            subscription.TrialEndsAt = trialEndsAt;
            // Also moves the period end, because Decide falls back to CurrentPeriodEnd when
            // TrialEndsAt is missing, and the DTO shows both.
            subscription.CurrentPeriodEnd = trialEndsAt;
            subscription.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<SubscriptionInvoiceDto>>> GetInvoicesAsync(Guid tenantId, CancellationToken cancellationToken = default)
    {
        try
        {
            // Filters through the subscription navigation, so all invoices of the tenant's
            // subscription rows are returned. They are ordered newest period first, and by
            // creation time when two periods start together.
            var invoices = await _context.SubscriptionInvoices
                .IgnoreQueryFilters()
                .AsNoTracking()
                .Where(i => !i.IsDeleted && i.TenantSubscription.ClinicTenantId == tenantId)
                .OrderByDescending(i => i.PeriodStart)
                .ThenByDescending(i => i.CreatedAt)
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<SubscriptionInvoiceDto>>.Success(invoices.Select(MapInvoice).ToList());
        }
        catch (Exception ex) { return OperationResult<IEnumerable<SubscriptionInvoiceDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<TenantAccessStatusDto>> GetAccessStatusAsync(Guid tenantId, CancellationToken cancellationToken = default)
    {
        try
        {
            var tenant = await _context.Tenants
                .IgnoreQueryFilters()
                .AsNoTracking()
                .FirstOrDefaultAsync(t => t.Id == tenantId && !t.IsDeleted, cancellationToken);
            // A missing or inactive tenant is blocked before any other query runs, and
            // RequiresSetup is reported as false.
            if (tenant is null || !tenant.IsActive)
                return OperationResult<TenantAccessStatusDto>.Success(Blocked("This clinic is not active.", null, false));

            // Setup is finished once the clinic profile has been saved.
            var requiresSetup = !await _context.ClinicProfiles
                .IgnoreQueryFilters()
                .AnyAsync(p => p.ClinicTenantId == tenantId && !p.IsDeleted, cancellationToken);

            var subscription = await _context.TenantSubscriptions
                .IgnoreQueryFilters()
                .AsNoTracking()
                .FirstOrDefaultAsync(s => s.ClinicTenantId == tenantId && !s.IsDeleted, cancellationToken);

            // One timestamp is taken here, so every comparison in Decide uses the same instant.
            return OperationResult<TenantAccessStatusDto>.Success(
                Decide(tenant, subscription, requiresSetup, DateTime.UtcNow));
        }
        catch (Exception ex) { return OperationResult<TenantAccessStatusDto>.Failure(ex.Message); }
    }

    /// <summary>
    /// Pure function of its inputs, with no database access, so the whole access policy can be
    /// checked by passing a fixed now.
    /// </summary>
    private static TenantAccessStatusDto Decide(Tenant tenant, TenantSubscription? subscription, bool requiresSetup, DateTime now)
    {
        if (subscription is null)
        {
            // For example, a tenant created 59 days ago is still allowed and sees its expiry one
            // day ahead. After 60 days it is blocked, and the same grace end is reported as
            // AccessExpiresAt.
            var graceEnd = tenant.CreatedAt + NoSubscriptionGrace;
            return graceEnd > now
                ? Allowed(graceEnd, requiresSetup)
                : Blocked("This clinic has no subscription. Choose a plan to continue.", graceEnd, requiresSetup);
        }

        switch (subscription.Status)
        {
            case SubscriptionStatus.Trialing:
            {
                // A trial with neither date set has no end and stays allowed with a null expiry.
                var trialEnd = subscription.TrialEndsAt ?? subscription.CurrentPeriodEnd;
                return trialEnd is null || trialEnd > now
                    ? Allowed(trialEnd, requiresSetup)
                    : Blocked("The free trial has ended. Choose a plan to continue.", trialEnd, requiresSetup);
            }
            case SubscriptionStatus.Active:
            {
                // Stripe renews on its own and reports through the webhook, so its period end is
                // not a limit here. A prepaid (Paymob) or otherwise unrenewed period ends access at
                // its end.
                var periodEnd = subscription.CurrentPeriodEnd;
                // Allowed when there is no period end, when the period hasn't ended, or when a
                // Stripe subscription is not scheduled to cancel. A row with no Stripe id, such as
                // a prepaid one, is blocked once the period end passes.
                if (periodEnd is null || periodEnd > now
                    || (!subscription.CancelAtPeriodEnd && !string.IsNullOrWhiteSpace(subscription.StripeSubscriptionId)))
                    return Allowed(periodEnd, requiresSetup);
                return Blocked("The paid period has ended. Renew the subscription to continue.", periodEnd, requiresSetup);
            }
            case SubscriptionStatus.PastDue:
            {
                // Counts grace from the period end, else from PastDueSince. When neither is set it
                // counts from now, so graceEnd is always in the future and access is allowed.
                var graceEnd = (subscription.CurrentPeriodEnd ?? subscription.PastDueSince ?? now)
                    .AddDays(ITenantSubscriptionService.PastDueGraceDays);
                return graceEnd > now
                    ? Allowed(graceEnd, requiresSetup)
                    : Blocked("The subscription payment is overdue. Update the payment method to continue.", graceEnd, requiresSetup);
            }
            case SubscriptionStatus.Canceled:
                // AccessExpiresAt carries the cancellation time here, which may be null.
                return Blocked("The subscription was canceled. Choose a plan to continue.", subscription.CanceledAt, requiresSetup);
            default:
                // Covers Suspended and any other status, including a row that AssignPlanAsync has
                // just created and that awaits payment.
                return Blocked("The subscription is not active. Complete the payment to continue.", subscription.CurrentPeriodEnd, requiresSetup);
        }
    }

    /// <summary>
    /// IsEligible and IsBlocked are always set as opposites, both here and in Blocked.
    /// </summary>
    private static TenantAccessStatusDto Allowed(DateTime? accessExpiresAt, bool requiresSetup) => new()
    {
        IsEligible = true,
        IsBlocked = false,
        RequiresSetup = requiresSetup,
        AccessExpiresAt = accessExpiresAt
    };

    private static TenantAccessStatusDto Blocked(string reason, DateTime? accessExpiresAt, bool requiresSetup) => new()
    {
        IsEligible = false,
        IsBlocked = true,
        RequiresSetup = requiresSetup,
        AccessExpiresAt = accessExpiresAt,
        Reason = reason
    };

    /// <summary>
    /// SubscriptionPlanName is null whenever the plan navigation wasn't loaded.
    /// </summary>
    private static TenantSubscriptionDto MapToDto(TenantSubscription subscription) => new()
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
    };

    private static SubscriptionInvoiceDto MapInvoice(SubscriptionInvoice invoice) => new()
    {
        Id = invoice.Id,
        Provider = invoice.Provider,
        StripeInvoiceId = invoice.StripeInvoiceId,
        AmountDue = invoice.AmountDue,
        AmountPaid = invoice.AmountPaid,
        Currency = invoice.Currency,
        Status = invoice.Status,
        PeriodStart = invoice.PeriodStart,
        PeriodEnd = invoice.PeriodEnd,
        PaidAt = invoice.PaidAt,
        InvoicePdfUrl = invoice.InvoicePdfUrl,
        HostedInvoiceUrl = invoice.HostedInvoiceUrl
    };

    /// <summary>
    /// Builds a result carrying a not-found error for the named entity, instead of a plain failure
    /// message.
    /// </summary>
    private static OperationResult NotFound(string entity)
    {
        var result = new OperationResult();
        result.AddNotFoundError(entity);
        return result;
    }

    private static OperationResult<T> NotFound<T>(string entity)
    {
        var result = new OperationResult<T>();
        result.AddNotFoundError(entity);
        return result;
    }
}
