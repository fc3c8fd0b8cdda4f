/*
 * Builds a clinic administrator's subscription page and starts the two payment flows it offers:
 * checkout for a new plan and the provider's billing portal. Each public method first checks that
 * the caller administers the clinic, then reads the clinic's subscription row by tenant id.
 * Failures and thrown exceptions come back as a failed OperationResult with a message. The same
 * offered-plan filter feeds the page's plan list and the check on which plan may be bought. Return
 * addresses come from the configured public base URL.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// A clinic administrator's own billing page: the plan the clinic is on, when the
/// trial ends, what the next invoice will be, and the buttons that move money.
/// </summary>
public class ClinicSubscriptionService : ValmeRexSubscriptionService
{
    /// <summary>Path under the site root; the clinic's id is appended.</summary>
    public const string PagePathPrefix = "/subscription/";

    private const string NotAdministrator =
        "Only clinic administrators can manage the clinic's subscription.";
    private const string MissingPublicAddress =
        "Set Invitations:PublicBaseUrl on the server so Stripe can return to the clinic's website.";
    /// <summary>
    /// GetAsync keeps the first 12 invoices in the order ITenantSubscriptionService returns them.
    /// </summary>
    private const int InvoiceCount = 12;

    private readonly ServerDbContext _context;
    private readonly ITenantSubscriptionService _subscriptions;
    private readonly IBillingGatewayService _gateway;
    private readonly TenantInvitationOptions _options;
    /// <summary>
    /// When no Paymob service is supplied, plans collected through Paymob offer no interval and
    /// drop out of the offered list.
    /// </summary>
    private readonly IPaymobBillingService? _paymob;

    public ClinicSubscriptionService(
        ServerDbContext context,
        ITenantSubscriptionService subscriptions,
        IBillingGatewayService gateway,
        IOptions<TenantInvitationOptions> options,
        IPaymobBillingService? paymob = null)
    {
        _context = context;
        _subscriptions = subscriptions;
        _gateway = gateway;
        _options = options.Value;
        _paymob = paymob;
    }

    /// <summary>
    /// Reads the subscription row and the access gate first. Plan details and invoices are added
    /// only when a row exists, and the offered plans come last.
    /// </summary>
    public async Task<OperationResult<ClinicSubscriptionDto>> GetAsync(
        Guid tenantId, Guid actorUserId, CancellationToken cancellationToken = default)
    {
        try
        {
            var tenant = await ClinicAdministrators.FindAdministeredClinicAsync(
                _context, tenantId, actorUserId, cancellationToken);
            if (tenant is null)
                return OperationResult<ClinicSubscriptionDto>.Failure(NotAdministrator);

            var subscription = await _context.TenantSubscriptions
                .AsNoTracking()
                .Include(s => s.SubscriptionPlan)
                .FirstOrDefaultAsync(s => s.ClinicTenantId == tenantId, cancellationToken);

            // The gate already decides, but the page also needs the reason and the
            // trial end. Reusing it keeps one definition of "watched subscription".
            var access = await _subscriptions.GetAccessStatusAsync(tenantId, cancellationToken);

            // A failed or empty gate result fails the whole page instead of showing it without a
            // block state.
            if (!access.Valid || access.Response is not { } gate)
                return OperationResult<ClinicSubscriptionDto>.Failure(access.GetErrorMessage());

            var dto = new ClinicSubscriptionDto
            {
                TenantId = tenant.Id,
                ClinicName = tenant.Name,
                HasSubscription = subscription is not null,
                IsBlocked = gate.IsBlocked,
                BlockedReason = gate.Reason,
                AccessExpiresAt = gate.AccessExpiresAt
            };

            if (subscription is not null)
            {
                var plan = subscription.SubscriptionPlan;
                dto.PlanId = subscription.SubscriptionPlanId;
                dto.PlanName = plan?.Name;
                // A trial is recognised only by its plan id, so a trial row never gets a price and
                // never counts as prepaid.
                dto.IsTrial = subscription.SubscriptionPlanId == SignupDefaults.TrialPlanId;
                dto.Status = subscription.Status;
                dto.BillingInterval = subscription.BillingInterval;
                dto.TrialEndsAt = subscription.TrialEndsAt;
                dto.CurrentPeriodEnd = subscription.CurrentPeriodEnd;
                dto.PastDueSince = subscription.PastDueSince;
                dto.CancelAtPeriodEnd = subscription.CancelAtPeriodEnd;
                dto.HasPaidSubscription = HasPaidSubscription(subscription);
                // Prepaid means a non-trial plan collected through Paymob with no Stripe
                // subscription behind it. For example, a Paymob plan whose row has a Stripe
                // subscription id is reported as not prepaid.
                dto.IsPrepaid = !dto.IsTrial
                    && plan is not null
                    && PaymobBillingService.Collects(plan)
                    && string.IsNullOrWhiteSpace(subscription.StripeSubscriptionId);
                // The portal button depends only on a Stripe customer id, the same value
                // OpenBillingPortalAsync requires.
                dto.CanManageBilling = !string.IsNullOrWhiteSpace(subscription.StripeCustomerId);

                if (plan is not null && !dto.IsTrial && subscription.BillingInterval is { } interval)
                {
                    // Annual picks AnnualPrice, and every other interval value falls to
                    // MonthlyPrice. With no interval set, Price and Currency stay unset.
                    dto.Price = interval == SubscriptionBillingInterval.Annual
                        ? plan.AnnualPrice
                        : plan.MonthlyPrice;
                    dto.Currency = plan.Currency;
                }

                var invoices = await _subscriptions.GetInvoicesAsync(tenantId, cancellationToken);

                // A failed invoice lookup does not fail the page; Invoices keeps its default.
                if (invoices.Valid && invoices.Response is not null)
                    dto.Invoices = invoices.Response.Take(InvoiceCount).ToList();
            }

            var plans = await OfferedPlansAsync(cancellationToken);
            // With no subscription row, dto.PlanId is never assigned, so no option is marked
            // current.
            dto.Plans = plans.Select(plan => MapToOption(plan, dto.PlanId)).ToList();

            return OperationResult<ClinicSubscriptionDto>.Success(dto);
        }
        catch (Exception ex) { return OperationResult<ClinicSubscriptionDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<string>> StartCheckoutAsync(
        Guid tenantId,
        Guid subscriptionPlanId,
        string? billingInterval,
        Guid actorUserId,
        CancellationToken cancellationToken = default)
    {
        try
        {
            if (await ClinicAdministrators.FindAdministeredClinicAsync(
                    _context, tenantId, actorUserId, cancellationToken) is null)
                return OperationResult<string>.Failure(NotAdministrator);

            var current = await _context.TenantSubscriptions
                .AsNoTracking()
                .FirstOrDefaultAsync(s => s.ClinicTenantId == tenantId, cancellationToken);

            // A paid Stripe subscription that is not canceled blocks a second checkout. A canceled
            // one, or a row without a Stripe subscription id, may check out again.
            if (current is not null && HasPaidSubscription(current))
                return OperationResult<string>.Failure(
                    "The clinic already has a paid subscription. Change its plan from Manage billing.");

            // Looking the plan up in the offered list rejects trial, inactive, deleted and
            // unpriced plans, and plans whose provider is not configured.
            var plan = (await OfferedPlansAsync(cancellationToken))
                .FirstOrDefault(p => p.Id == subscriptionPlanId);

            if (plan is null)
                return OperationResult<string>.Failure("This plan is not available.");

            var pageUrl = PageUrl(tenantId);
            if (pageUrl is null)
                return OperationResult<string>.Failure(MissingPublicAddress);

            // The query tells the page which provider the customer returned from. For example, a
            // Paymob plan returns to /subscription/{tenantId}?checkout=paymob.
            var successUrl = pageUrl + (PaymobBillingService.Collects(plan)
                ? "?checkout=paymob"
                : "?checkout=success");

            var result = await _subscriptions.AssignPlanAsync(
                tenantId, subscriptionPlanId, billingInterval, successUrl,
                pageUrl + "?checkout=cancel", cancellationToken);

            if (!result.Valid)
                return OperationResult<string>.Failure(result.GetErrorMessage());

            var url = result.Response;
            // A successful call that yields a null or empty address is still reported as a
            // failure.
            return url is { Length: > 0 }
                ? OperationResult<string>.Success(url)
                : OperationResult<string>.Failure("The payment provider did not return a checkout page.");
        }
        catch (Exception ex) { return OperationResult<string>.Failure(ex.Message); }
    }

    /// <summary>
    /// Returns the address of the provider's portal for the clinic's Stripe customer, which sends
    /// the user back to the subscription page.
    /// </summary>
    public async Task<OperationResult<string>> OpenBillingPortalAsync(
        Guid tenantId, Guid actorUserId, CancellationToken cancellationToken = default)
    {
        try
        {
            if (await ClinicAdministrators.FindAdministeredClinicAsync(
                    _context, tenantId, actorUserId, cancellationToken) is null)
                return OperationResult<string>.Failure(NotAdministrator);

            // Only the customer id column is read, so a missing row and a blank id both lead to
            // the same failure below.
            var customer = await _context.TenantSubscriptions
                .AsNoTracking()
                .Where(s => s.ClinicTenantId == tenantId)
                .Select(s => s.StripeCustomerId)
                .FirstOrDefaultAsync(cancellationToken);

            if (string.IsNullOrWhiteSpace(customer))
                return OperationResult<string>.Failure(
                    "The clinic has no billing account yet. Subscribe to a plan first.");

            var pageUrl = PageUrl(tenantId);
            if (pageUrl is null)
                return OperationResult<string>.Failure(MissingPublicAddress);

            var url = await _gateway.CreatePortalSessionAsync(customer, pageUrl, cancellationToken);
            return OperationResult<string>.Success(url);
        }
        catch (Exception ex) { return OperationResult<string>.Failure(ex.Message); }
    }

    /// <summary>Every standard plan a clinic can still subscribe to.</summary>
    private async Task<List<SubscriptionPlan>> OfferedPlansAsync(CancellationToken cancellationToken)
    {
        // Ties on SortOrder are broken by the lower monthly price first.
        var plans = await _context.SubscriptionPlans
            .AsNoTracking()
            .Where(p => p.IsActive && !p.IsDeleted && p.Id != SignupDefaults.TrialPlanId)
            .OrderBy(p => p.SortOrder)
            .ThenBy(p => p.MonthlyPrice)
            .ToListAsync(cancellationToken);

        // Plans offering neither interval are dropped. These checks run in memory because they
        // depend on service configuration as well as plan columns.
        return plans.Where(p => OffersMonthly(p) || OffersAnnual(p)).ToList();
    }

    /// <summary>Whether a Paymob billing service is present and configured.</summary>
    private bool PaymobConfigured => _paymob?.IsConfigured == true;

    /// <summary>
    /// A Paymob plan needs a configured Paymob service and a positive price, and any other plan
    /// needs a Stripe price id for the interval. OffersAnnual mirrors this with the annual fields,
    /// so a Paymob plan with MonthlyPrice 0 and AnnualPrice 100 offers annual only.
    /// </summary>
    private bool OffersMonthly(SubscriptionPlan plan) => PaymobBillingService.Collects(plan)
        ? PaymobConfigured && plan.MonthlyPrice > 0
        : !string.IsNullOrWhiteSpace(plan.StripePriceIdMonthly);

    private bool OffersAnnual(SubscriptionPlan plan) => PaymobBillingService.Collects(plan)
        ? PaymobConfigured && plan.AnnualPrice > 0
        : !string.IsNullOrWhiteSpace(plan.StripePriceIdAnnual);

    /// <summary>
    /// The page flag and the checkout guard both use this, so they agree on what counts as paid.
    /// </summary>
    private static bool HasPaidSubscription(TenantSubscription subscription)
    {
        // A Stripe subscription that has not been cancelled.
        return !string.IsNullOrWhiteSpace(subscription.StripeSubscriptionId)
            && subscription.Status != SubscriptionStatus.Canceled;
    }

    private string? PageUrl(Guid tenantId)
    {
        var url = TenantInvitationLinks.PublicUrl(_options.PublicBaseUrl, PagePathPrefix + tenantId);
        // A result starting with '/' is treated as having no public base address, and callers then
        // report MissingPublicAddress.
        return url.StartsWith('/') ? null : url;
    }

    /// <summary>
    /// IsPrepaid here reflects only the collecting provider. The subscription-level flag in
    /// GetAsync also checks for a trial and a Stripe subscription id.
    /// </summary>
    private ClinicPlanOptionDto MapToOption(SubscriptionPlan plan, Guid? currentPlanId) => new()
    {
        Id = plan.Id,
        Name = plan.Name,
        Description = plan.Description,
        MonthlyPrice = plan.MonthlyPrice,
        AnnualPrice = plan.AnnualPrice,
        Currency = plan.Currency,
        MaxUsers = plan.MaxUsers,
        MaxPatients = plan.MaxPatients,
        OffersMonthly = OffersMonthly(plan),
        OffersAnnual = OffersAnnual(plan),
        IsCurrent = plan.Id == currentPlanId,
        IsPrepaid = PaymobBillingService.Collects(plan)
    };
}
