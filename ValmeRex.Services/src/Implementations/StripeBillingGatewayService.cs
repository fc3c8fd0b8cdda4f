/*
 * Connects the app's billing to Stripe. The public methods create customers, Checkout sessions,
 * billing-portal sessions, products and prices through Stripe SDK services. ProcessWebhookAsync
 * verifies incoming events and mirrors them onto the tenant subscription, add-on and invoice rows
 * in ServerDbContext. Products use an id built from the plan code, so EnsurePlanPriceAsync and
 * FindPlanAsync can find them again without storing Stripe-generated product ids. The portal
 * configuration is recognised by a metadata flag, which CreatePortalSessionAsync and
 * PublishPortalConfigurationAsync both look up through FindPortalConfigurationAsync. When no
 * tenant subscription carries the event's Stripe subscription id, the subscription webhook
 * handlers fall back to add-ons.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.Interfaces;
using Stripe;
using Stripe.BillingPortal;
using Events = Stripe.EventTypes;
using Session = Stripe.Checkout.Session;
using SessionCreateOptions = Stripe.Checkout.SessionCreateOptions;
using SessionLineItemOptions = Stripe.Checkout.SessionLineItemOptions;
using SessionService = Stripe.Checkout.SessionService;
using PortalSessionCreateOptions = Stripe.BillingPortal.SessionCreateOptions;
using PortalSessionService = Stripe.BillingPortal.SessionService;

namespace ValmeRex.Services.Implementations;

public class StripeBillingGatewayService : IBillingGatewayService
{
    /// <summary>
    /// The webhook handlers change tracked entities loaded through this context in place and
    /// persist them with their own SaveChangesAsync calls.
    /// </summary>
    private readonly ServerDbContext _context;
    private readonly StripeOptions _options;

    /// <summary>
    /// Prefix shared by product ids and price lookup keys. FindPlanAsync strips it to recover a
    /// plan code, so changing it stops products created earlier from matching.
    /// </summary>
    private const string PlanProductPrefix = "valmerex-plan-";
    /// <summary>
    /// Metadata key written on products and prices, holding the plan code.
    /// </summary>
    private const string PlanCodeMetadataKey = "valmerex_plan_code";
    /// <summary>
    /// This key/value pair marks the portal configuration this service owns.
    /// FindPortalConfigurationAsync requires both to match exactly, so other configurations in the
    /// account are ignored.
    /// </summary>
    private const string PortalMetadataKey = "valmerex";
    private const string PortalMetadataValue = "subscriptions";

    public StripeBillingGatewayService(ServerDbContext context, IOptions<StripeOptions> options)
    {
        _context = context;
        _options = options.Value;
        // Sets the process-wide static API key each time the service is constructed. Every SDK
        // service created below without an explicit client uses it.
        StripeConfiguration.ApiKey = _options.SecretKey;
    }

    public async Task<string> CreateCustomerAsync(string name, string email, CancellationToken cancellationToken = default)
    {
        // Returns the new Stripe customer id, which callers pass back to the other methods as
        // stripeCustomerId.
        var customer = await new CustomerService().CreateAsync(new CustomerCreateOptions { Name = name, Email = email }, cancellationToken: cancellationToken);
        return customer.Id;
    }

    public async Task UpdateCustomerAsync(string stripeCustomerId, string name, string email, CancellationToken cancellationToken = default)
    {
        // Overwrites name and email on the existing customer. Errors from Stripe surface as
        // StripeException.
        await new CustomerService().UpdateAsync(stripeCustomerId, new CustomerUpdateOptions { Name = name, Email = email }, cancellationToken: cancellationToken);
    }

    public async Task<string> CreateCheckoutSessionAsync(string stripeCustomerId, string priceId, string successUrl, string cancelUrl, IDictionary<string, string> metadata, CancellationToken cancellationToken = default)
    {
        // Subscription-mode Checkout for one unit of one price. The caller's metadata is copied
        // into the session so HandleCheckoutCompletedAsync can read tenantId, tenantAddOnId,
        // subscriptionPlanId and billingInterval back from the completed event.
        var session = await new SessionService().CreateAsync(new SessionCreateOptions
        {
            Customer = stripeCustomerId,
            Mode = "subscription",
            LineItems =
            [
                new SessionLineItemOptions { Price = priceId, Quantity = 1 }
            ],
            SuccessUrl = successUrl,
            CancelUrl = cancelUrl,
            Metadata = new Dictionary<string, string>(metadata)
        }, cancellationToken: cancellationToken);

        // Returns the hosted page URL for the caller to redirect the customer to.
        return session.Url!;
    }

    public async Task ChangeSubscriptionPriceAsync(
        string stripeSubscriptionId,
        string priceId,
        CancellationToken cancellationToken = default)
    {
        var service = new SubscriptionService();
        var subscription = await service.GetAsync(stripeSubscriptionId, cancellationToken: cancellationToken);
        // Only the first subscription item is changed. With no items the method throws before any
        // update is sent.
        var item = subscription.Items?.Data?.FirstOrDefault()
            ?? throw new InvalidOperationException("The Stripe subscription has no item to change.");

        // Passing the existing item id replaces that item's price instead of adding a second item.
        // create_prorations makes Stripe credit or charge the difference for the rest of the
        // period.
        await service.UpdateAsync(stripeSubscriptionId, new SubscriptionUpdateOptions
        {
            Items =
            [
                new SubscriptionItemOptions { Id = item.Id, Price = priceId }
            ],
            ProrationBehavior = "create_prorations"
        }, cancellationToken: cancellationToken);
    }

    public async Task<string> CreatePortalSessionAsync(string stripeCustomerId, string returnUrl, CancellationToken cancellationToken = default)
    {
        // If no flagged configuration exists, Configuration stays null and Stripe falls back to
        // the account's default portal configuration.
        var configuration = await FindPortalConfigurationAsync(cancellationToken);

        var session = await new PortalSessionService().CreateAsync(new PortalSessionCreateOptions
        {
            Customer = stripeCustomerId,
            ReturnUrl = returnUrl,
            Configuration = configuration?.Id
        }, cancellationToken: cancellationToken);

        return session.Url!;
    }

    /// <summary>
    /// Returns a price id for the plan, amount, currency and interval. It reuses CurrentPriceId
    /// while that price still matches and otherwise creates a new price.
    /// </summary>
    public async Task<string> EnsurePlanPriceAsync(StripePlanPrice price, CancellationToken cancellationToken = default)
    {
        // The product is created or refreshed first so the price can point at its derived id.
        var productId = await EnsurePlanProductAsync(price.PlanCode, price.PlanName, cancellationToken);
        // Any interval other than Annual bills monthly.
        var interval = price.Interval == SubscriptionBillingInterval.Annual ? "year" : "month";
        // Stripe reports currencies in lower case, so the value is normalised before both the
        // comparison and the creation.
        var currency = price.Currency.ToLowerInvariant();

        var priceService = new Stripe.PriceService();

        if (!string.IsNullOrWhiteSpace(price.CurrentPriceId))
        {
            // An unknown or deleted price id yields null through GetOrNullAsync instead of
            // throwing. Other Stripe errors still propagate.
            var current = await GetOrNullAsync(() => priceService.GetAsync(price.CurrentPriceId, cancellationToken: cancellationToken));

            // Every field must still match. For example, a stored price of 2900 cents checked
            // against a plan now priced at 3400 fails the UnitAmount test, and a new price is
            // created, since Stripe prices cannot have their amount edited.
            if (current is not null
                && current.Active
                && current.ProductId == productId
                && current.UnitAmount == price.UnitAmount
                && string.Equals(current.Currency, currency, StringComparison.OrdinalIgnoreCase)
                && current.Recurring?.Interval == interval)
            {
                return current.Id;
            }
        }

        // The lookup key, e.g. "valmerex-plan-basic-month", stays the same for every version of a
        // plan's price at one interval. TransferLookupKey moves it from the previous price to this
        // new one. The previous price is not deactivated here.
        var created = await priceService.CreateAsync(new PriceCreateOptions
        {
            Product = productId,
            UnitAmount = price.UnitAmount,
            Currency = currency,
            Recurring = new PriceRecurringOptions { Interval = interval },
            LookupKey = $"{PlanProductPrefix}{price.PlanCode}-{interval}",
            TransferLookupKey = true,
            Metadata = new Dictionary<string, string> { [PlanCodeMetadataKey] = price.PlanCode }
        }, cancellationToken: cancellationToken);

        return created.Id;
    }

    /// <summary>
    /// Builds one feature set and either creates the flagged portal configuration or overwrites the
    /// features of the existing one, so repeated calls keep working on a single configuration.
    /// </summary>
    public async Task PublishPortalConfigurationAsync(
        IReadOnlyList<StripePortalPlan> plans,
        CancellationToken cancellationToken = default)
    {
        var products = new List<ConfigurationFeaturesSubscriptionUpdateProductOptions>();
        foreach (var plan in plans)
        {
            // Plans without prices are left out of the list of products customers can switch
            // between.
            if (plan.PriceIds.Count == 0)
            {
                continue;
            }

            // The product id comes from PlanProductId, so it names the same products
            // EnsurePlanProductAsync creates.
            products.Add(new ConfigurationFeaturesSubscriptionUpdateProductOptions
            {
                Product = PlanProductId(plan.PlanCode),
                Prices = plan.PriceIds.ToList()
            });
        }

        // Customers can edit contact details, view invoices, change payment methods and cancel at
        // period end. Plan switching is turned off when the product list is empty. Otherwise it
        // allows only price changes among the listed products, prorated the same way as
        // ChangeSubscriptionPriceAsync.
        var features = new ConfigurationFeaturesOptions
        {
            CustomerUpdate = new ConfigurationFeaturesCustomerUpdateOptions
            {
                Enabled = true,
                AllowedUpdates = ["email", "address", "tax_id"]
            },
            InvoiceHistory = new ConfigurationFeaturesInvoiceHistoryOptions { Enabled = true },
            PaymentMethodUpdate = new ConfigurationFeaturesPaymentMethodUpdateOptions { Enabled = true },
            SubscriptionCancel = new ConfigurationFeaturesSubscriptionCancelOptions
            {
                Enabled = true,
                Mode = "at_period_end"
            },
            SubscriptionUpdate = products.Count == 0
                ? new ConfigurationFeaturesSubscriptionUpdateOptions { Enabled = false }
                : new ConfigurationFeaturesSubscriptionUpdateOptions
                {
                    Enabled = true,
                    DefaultAllowedUpdates = ["price"],
                    Products = products,
                    ProrationBehavior = "create_prorations"
                }
        };

        var service = new ConfigurationService();
        // Only the first active configuration that carries the metadata flag is considered.
        var existing = await FindPortalConfigurationAsync(cancellationToken);

        if (existing is null)
        {
            // FindPortalConfigurationAsync searches for the metadata flag written here. Without
            // the flag, each publish would create another configuration.
            await service.CreateAsync(new ConfigurationCreateOptions
            {
                Name = "ValmeRex subscriptions",
                Features = features,
                Metadata = new Dictionary<string, string> { [PortalMetadataKey] = PortalMetadataValue }
            }, cancellationToken: cancellationToken);

            return;
        }

        // Only Features is sent, so the existing configuration keeps its name and metadata.
        await service.UpdateAsync(existing.Id, new ConfigurationUpdateOptions
        {
            Features = features
        }, cancellationToken: cancellationToken);
    }

    /// <summary>
    /// The product id is derived from the plan code, e.g. "basic" becomes "valmerex-plan-basic".
    /// FindPlanAsync strips this same prefix to get the code back, so both must keep the same
    /// format.
    /// </summary>
    internal static string PlanProductId(string planCode) => $"{PlanProductPrefix}{planCode}";

    /// <summary>
    /// Fetches the product by its derived id. It creates the product with that explicit id when it
    /// is missing, and renames or reactivates it when it differs. The derived id is returned in
    /// every case.
    /// </summary>
    private static async Task<string> EnsurePlanProductAsync(string planCode, string planName, CancellationToken cancellationToken)
    {
        var productId = PlanProductId(planCode);
        var service = new ProductService();
        var existing = await GetOrNullAsync(() => service.GetAsync(productId, cancellationToken: cancellationToken));

        if (existing is null)
        {
            // Setting Id explicitly makes the product addressable by plan code without storing a
            // Stripe-generated id.
            await service.CreateAsync(new ProductCreateOptions
            {
                Id = productId,
                Name = planName,
                Metadata = new Dictionary<string, string> { [PlanCodeMetadataKey] = planCode }
            }, cancellationToken: cancellationToken);
        }
        else if (existing.Name != planName || !existing.Active)
        {
            // Only the name and the active flag are corrected; the metadata is not rewritten.
            await service.UpdateAsync(productId, new ProductUpdateOptions
            {
                Name = planName,
                Active = true
            }, cancellationToken: cancellationToken);
        }

        return productId;
    }

    private static async Task<Configuration?> FindPortalConfigurationAsync(CancellationToken cancellationToken)
    {
        var service = new ConfigurationService();

        // Pages through the active configurations until the flagged one is found. An inactive
        // configuration is never returned, even if it carries the flag.
        await foreach (var configuration in service.ListAutoPagingAsync(
            new ConfigurationListOptions { Active = true }, cancellationToken: cancellationToken))
        {
            if (configuration.Metadata is not null
                && configuration.Metadata.TryGetValue(PortalMetadataKey, out var flag)
                && flag == PortalMetadataValue)
            {
                return configuration;
            }
        }

        return null;
    }

    /// <summary>
    /// Turns Stripe's resource_missing error into null so callers can treat "not found" as a normal
    /// branch. Any other StripeException or exception type is not caught by the filter and
    /// propagates unchanged.
    /// </summary>
    private static async Task<T?> GetOrNullAsync<T>(Func<Task<T>> get) where T : class
    {
        try
        {
            return await get();
        }
        catch (StripeException ex) when (ex.StripeError?.Code == "resource_missing")
        {
            return null;
        }
    }

    public async Task CancelSubscriptionAsync(string stripeSubscriptionId, CancellationToken cancellationToken = default)
    {
        // Ends the subscription immediately, unlike ScheduleCancellationAsync. The resulting
        // customer.subscription.deleted webhook then updates the local record in
        // HandleSubscriptionDeletedAsync.
        await new SubscriptionService().CancelAsync(stripeSubscriptionId, cancellationToken: cancellationToken);
    }

    public async Task ScheduleCancellationAsync(string stripeSubscriptionId, CancellationToken cancellationToken = default)
    {
        // The subscription keeps running to the end of the paid period. The
        // customer.subscription.updated event that follows sets CancelAtPeriodEnd locally.
        await new SubscriptionService().UpdateAsync(stripeSubscriptionId, new SubscriptionUpdateOptions { CancelAtPeriodEnd = true }, cancellationToken: cancellationToken);
    }

    public async Task ReactivateSubscriptionAsync(string stripeSubscriptionId, CancellationToken cancellationToken = default)
    {
        // Reverses ScheduleCancellationAsync by clearing the flag in Stripe.
        await new SubscriptionService().UpdateAsync(stripeSubscriptionId, new SubscriptionUpdateOptions { CancelAtPeriodEnd = false }, cancellationToken: cancellationToken);
    }

    public async Task<OperationResult> ProcessWebhookAsync(string payload, string signatureHeader, CancellationToken cancellationToken = default)
    {
        try
        {
            // Checks the signature header against the webhook secret and parses the event. A bad
            // or stale signature throws StripeException, which is returned as a failure below.
            var stripeEvent = EventUtility.ConstructEvent(payload, signatureHeader, _options.WebhookSecret);

            // Event types not listed here are acknowledged as success without any change.
            switch (stripeEvent.Type)
            {
                case Events.CheckoutSessionCompleted:
                    await HandleCheckoutCompletedAsync(stripeEvent, cancellationToken);
                    break;
                case Events.CustomerSubscriptionUpdated:
                    await HandleSubscriptionUpdatedAsync(stripeEvent, cancellationToken);
                    break;
                case Events.CustomerSubscriptionDeleted:
                    await HandleSubscriptionDeletedAsync(stripeEvent, cancellationToken);
                    break;
                case Events.InvoicePaid:
                case Events.InvoicePaymentFailed:
                    await HandleInvoiceEventAsync(stripeEvent, cancellationToken);
                    break;
            }

            return OperationResult.Success();
        }
        catch (StripeException ex)
        {
            // Both catch blocks turn any error into a failed OperationResult carrying the
            // exception message, including database errors raised inside the handlers. No
            // exception reaches the caller.
            return OperationResult.Failure(ex.Message);
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    private async Task HandleCheckoutCompletedAsync(Event stripeEvent, CancellationToken cancellationToken)
    {
        // Only a Checkout Session payload is handled; any other object type ends the handler
        // silently.
        if (stripeEvent.Data.Object is not Session session)
        {
            return;
        }

        // Add-on checkouts carry tenantAddOnId and are handled entirely in this branch. They never
        // fall through to the tenant subscription path.
        if (session.Metadata is not null
            && session.Metadata.TryGetValue("tenantAddOnId", out var addOnIdText)
            && Guid.TryParse(addOnIdText, out var addOnId))
        {
            // An unknown add-on id ends the handler without saving.
            var addOn = await _context.TenantAddOns.FirstOrDefaultAsync(a => a.Id == addOnId, cancellationToken);

            if (addOn is null)
            {
                return;
            }

            var now = DateTime.UtcNow;

            // A paid addon is an add-on plan from now on. If it was
            // purchased while its trial was still running, keep the trial
            // intact - ending it here would lock the clinic out of the
            // feature without ever having taken its money.
            if (!AddOnRules.IsActive(addOn, now))
            {
                // When IsActive returns false, the paid add-on's start is reset to this moment.
                addOn.StartedAt = now;
            }

            // Storing the Stripe subscription id here is what lets later subscription and invoice
            // webhooks find this add-on through UpdateAddOnAsync and HandleInvoiceEventAsync.
            addOn.StripeSubscriptionId = session.SubscriptionId;
            addOn.Source = AddOnSource.Stripe;
            addOn.Status = AddOnStatus.Active;
            // The period end is cleared here and filled in by a later
            // customer.subscription.updated event.
            addOn.CurrentPeriodEnd = null;
            addOn.CanceledAt = null;
            addOn.PastDueSince = null;
            addOn.ModifiedAt = now;

            await _context.SaveChangesAsync(cancellationToken);
            return;
        }

        // Plan checkouts need a parseable tenantId. Without one, the event is ignored.
        if (session.Metadata is null
            || !session.Metadata.TryGetValue("tenantId", out var tenantIdText)
            || !Guid.TryParse(tenantIdText, out var tenantId))
        {
            return;
        }

        // If the tenant has no subscription row, the event is dropped without changes.
        var subscription = await _context.TenantSubscriptions.FirstOrDefaultAsync(s => s.ClinicTenantId == tenantId, cancellationToken);

        if (subscription is null)
        {
            return;
        }

        // The checkout always carries the plan and cycle of the flow that
        // opened it, so this is what applies a pending plan change for a
        // brand-new subscription that had to pay first.
        if (session.Metadata.TryGetValue("subscriptionPlanId", out var planIdText)
            && Guid.TryParse(planIdText, out var planId))
        {
            var plan = await _context.SubscriptionPlans.FirstOrDefaultAsync(p => p.Id == planId, cancellationToken);

            if (plan is not null)
            {
                // A missing or unparseable billingInterval falls back to Monthly. For example,
                // "Annual" parses to Annual, while "yearly" yields Monthly.
                var interval = session.Metadata.TryGetValue("billingInterval", out var intervalText)
                               && Enum.TryParse<SubscriptionBillingInterval>(intervalText, out var parsed)
                    ? parsed
                    : SubscriptionBillingInterval.Monthly;

                // The plan change is applied first, and the status fields set below come after
                // whatever the helper changes.
                await SubscriptionPlanChanges.ApplyAsync(_context, subscription, plan, interval, cancellationToken);
            }
        }

        // The subscription is marked active, and cancellation and past-due state are cleared
        // whatever they were before. CurrentPeriodEnd is left for customer.subscription.updated to
        // fill in.
        subscription.StripeSubscriptionId = session.SubscriptionId;
        subscription.Status = SubscriptionStatus.Active;
        subscription.CurrentPeriodEnd = null;
        subscription.CancelAtPeriodEnd = false;
        subscription.CanceledAt = null;
        subscription.PastDueSince = null;
        subscription.ModifiedAt = DateTime.UtcNow;

        await _context.SaveChangesAsync(cancellationToken);
    }

    private async Task HandleSubscriptionUpdatedAsync(Event stripeEvent, CancellationToken cancellationToken)
    {
        if (stripeEvent.Data.Object is not Subscription stripeSubscription)
        {
            return;
        }

        // Matched by Stripe subscription id. Events for subscriptions not linked by a checkout
        // fall to the add-on path or are ignored.
        var subscription = await _context.TenantSubscriptions
            .FirstOrDefaultAsync(s => s.StripeSubscriptionId == stripeSubscription.Id, cancellationToken);

        if (subscription is null)
        {
            // The same event drives add-ons: UpdateAddOnAsync copies the mapped status and the
            // first item's period end, and does nothing if no add-on matches either.
            await UpdateAddOnAsync(stripeSubscription.Id, MapStripeAddOnStatus(stripeSubscription.Status),
                stripeSubscription.Items?.Data?.FirstOrDefault()?.CurrentPeriodEnd, cancellationToken);

            return;
        }

        // Unlisted Stripe statuses become Suspended here. For example, "incomplete" is Suspended
        // for a tenant subscription but PendingPayment in the add-on mapping.
        var mapped = MapStripeSubscriptionStatus(stripeSubscription.Status);

        // Keep PastDueSince consistent with the transition even though Stripe
        // often sends the paid invoice's subscription.updated and
        // invoice.paid in arbitrary order.
        ApplyPastDueTransition(subscription, mapped);

        subscription.Status = mapped;
        // The period end comes from the first subscription item and is null when there are no
        // items.
        subscription.CurrentPeriodEnd = stripeSubscription.Items?.Data?.FirstOrDefault()?.CurrentPeriodEnd;
        // The subscription counts as scheduled for cancellation both when cancel_at_period_end is
        // set and when a fixed CancelAt date exists.
        subscription.CancelAtPeriodEnd = stripeSubscription.CancelAtPeriodEnd || stripeSubscription.CancelAt.HasValue;
        subscription.ModifiedAt = DateTime.UtcNow;

        // Follow any plan change that happened in Stripe itself: the customer
        // portal lets the clinic switch plans directly, and that must reach
        // the record rather than leave the portal and the app disagreeing.
        var price = stripeSubscription.Items?.Data?.FirstOrDefault()?.Price;

        if (price is not null)
        {
            var match = await FindPlanAsync(price, cancellationToken);

            if (match is { } resolved)
            {
                var (plan, interval) = resolved;

                // ApplyAsync runs only when the plan or interval actually differs, so a replayed
                // event does not reapply the same change.
                if (subscription.SubscriptionPlanId != plan.Id || subscription.BillingInterval != interval)
                {
                    await SubscriptionPlanChanges.ApplyAsync(_context, subscription, plan, interval, cancellationToken);
                }
            }
        }

        await _context.SaveChangesAsync(cancellationToken);
    }

    // Matches a Stripe price to the local plan that owns it: first by the
    // stored price ids, then by the product id this service created, which
    // covers portal-driven changes to a plan ValmeRex hasn't linked yet.
    private async Task<(SubscriptionPlan Plan, SubscriptionBillingInterval Interval)?> FindPlanAsync(
        Stripe.Price price,
        CancellationToken cancellationToken)
    {
        // Both price-id columns are searched in one query, and the interval is chosen by which
        // column matched.
        var plan = await _context.SubscriptionPlans.FirstOrDefaultAsync(
            p => p.StripePriceIdMonthly == price.Id || p.StripePriceIdAnnual == price.Id, cancellationToken);

        if (plan is not null)
        {
            // If a plan holds the same id in both columns, Annual wins.
            return (plan, plan.StripePriceIdAnnual == price.Id
                ? SubscriptionBillingInterval.Annual
                : SubscriptionBillingInterval.Monthly);
        }

        var productId = price.ProductId;

        // For example, product "valmerex-plan-basic" yields code "basic". Deleted plans are
        // excluded in this fallback, while the price-id match above does not filter them.
        if (productId is not null && productId.StartsWith(PlanProductPrefix, StringComparison.Ordinal))
        {
            var code = productId[PlanProductPrefix.Length..];
            plan = await _context.SubscriptionPlans.FirstOrDefaultAsync(
                p => p.Code == code && !p.IsDeleted, cancellationToken);

            if (plan is not null)
            {
                // Any interval other than "year" counts as monthly, matching the mapping in
                // EnsurePlanPriceAsync.
                var annual = price.Recurring?.Interval == "year";
                return (plan, annual ? SubscriptionBillingInterval.Annual : SubscriptionBillingInterval.Monthly);
            }
        }

        return null;
    }

    /// <summary>
    /// Keeps the first past-due time across repeated PastDue updates and clears it on any other
    /// status. PastDueSince therefore dates the start of the current arrears.
    /// </summary>
    private static void ApplyPastDueTransition(TenantSubscription subscription, SubscriptionStatus newStatus)
    {
        if (newStatus == SubscriptionStatus.PastDue)
        {
            subscription.PastDueSince ??= DateTime.UtcNow;
        }
        else
        {
            subscription.PastDueSince = null;
        }
    }

    private async Task HandleSubscriptionDeletedAsync(Event stripeEvent, CancellationToken cancellationToken)
    {
        if (stripeEvent.Data.Object is not Subscription stripeSubscription)
        {
            return;
        }

        var subscription = await _context.TenantSubscriptions
            .FirstOrDefaultAsync(s => s.StripeSubscriptionId == stripeSubscription.Id, cancellationToken);

        if (subscription is null)
        {
            // An unmatched deletion cancels the add-on with that Stripe id, if one exists. Its
            // period end stays unchanged.
            await UpdateAddOnAsync(stripeSubscription.Id, AddOnStatus.Canceled, null, cancellationToken);
            return;
        }

        // CurrentPeriodEnd and PastDueSince keep their previous values.
        subscription.Status = SubscriptionStatus.Canceled;
        subscription.CancelAtPeriodEnd = false;
        subscription.CanceledAt = DateTime.UtcNow;
        subscription.ModifiedAt = DateTime.UtcNow;

        await _context.SaveChangesAsync(cancellationToken);
    }

    private async Task HandleInvoiceEventAsync(Event stripeEvent, CancellationToken cancellationToken)
    {
        if (stripeEvent.Data.Object is not global::Stripe.Invoice invoice)
        {
            return;
        }

        // Invoice.subscription is obsolete; SubscriptionDetails carries the
        // same id.
        var invoiceSubscriptionId = invoice.Parent?.SubscriptionDetails?.SubscriptionId;

        // Add-on invoices only change the add-on's status. They are never recorded as
        // SubscriptionInvoice rows.
        if (!string.IsNullOrEmpty(invoiceSubscriptionId)
            && await _context.TenantAddOns.AnyAsync(a => a.StripeSubscriptionId == invoiceSubscriptionId, cancellationToken))
        {
            if (stripeEvent.Type == Events.InvoicePaymentFailed)
            {
                await UpdateAddOnAsync(invoiceSubscriptionId, AddOnStatus.PastDue, null, cancellationToken);
            }
            else if (stripeEvent.Type == Events.InvoicePaid)
            {
                await UpdateAddOnAsync(invoiceSubscriptionId, AddOnStatus.Active, null, cancellationToken);
            }

            return;
        }

        // Tenant invoices are matched by customer id rather than subscription id. Any tenant-path
        // invoice for that customer is recorded against the tenant subscription.
        var subscription = await _context.TenantSubscriptions
            .FirstOrDefaultAsync(s => s.StripeCustomerId == invoice.CustomerId, cancellationToken);

        if (subscription is null)
        {
            return;
        }

        // Unknown invoice statuses default to Open.
        var status = MapStripeInvoiceStatus(invoice.Status);

        // Looking up by StripeInvoiceId first means repeated events for one invoice update a
        // single row.
        var existing = await _context.SubscriptionInvoices
            .FirstOrDefaultAsync(i => i.StripeInvoiceId == invoice.Id, cancellationToken);

        if (existing is null)
        {
            // Stripe amounts arrive in minor units, so dividing by 100m turns 2900 into 29.00.
            // PaidAt is the time the webhook is processed.
            _context.SubscriptionInvoices.Add(new SubscriptionInvoice
            {
                TenantSubscriptionId = subscription.Id,
                StripeInvoiceId = invoice.Id,
                AmountDue = invoice.AmountDue / 100m,
                AmountPaid = invoice.AmountPaid / 100m,
                Currency = invoice.Currency,
                Status = status,
                PeriodStart = invoice.PeriodStart,
                PeriodEnd = invoice.PeriodEnd,
                PaidAt = status == SubscriptionInvoiceStatus.Paid ? DateTime.UtcNow : null,
                InvoicePdfUrl = invoice.InvoicePdf,
                HostedInvoiceUrl = invoice.HostedInvoiceUrl
            });
        }
        else
        {
            existing.AmountDue = invoice.AmountDue / 100m;
            existing.AmountPaid = invoice.AmountPaid / 100m;
            existing.Status = status;
            // The first recorded PaidAt is kept on later updates. A status other than paid leaves
            // any earlier PaidAt untouched.
            existing.PaidAt = status == SubscriptionInvoiceStatus.Paid
                ? existing.PaidAt ?? DateTime.UtcNow
                : existing.PaidAt;
            existing.InvoicePdfUrl = invoice.InvoicePdf;
            existing.HostedInvoiceUrl = invoice.HostedInvoiceUrl;
            existing.ModifiedAt = DateTime.UtcNow;
        }

        // A failed payment always marks the tenant past due. A paid invoice lifts only a PastDue
        // status, so Trialing, Canceled or Suspended are not overwritten.
        if (stripeEvent.Type == Events.InvoicePaymentFailed)
        {
            ApplyPastDueTransition(subscription, SubscriptionStatus.PastDue);
            subscription.Status = SubscriptionStatus.PastDue;
            subscription.ModifiedAt = DateTime.UtcNow;
        }
        else if (stripeEvent.Type == Events.InvoicePaid && subscription.Status == SubscriptionStatus.PastDue)
        {
            ApplyPastDueTransition(subscription, SubscriptionStatus.Active);
            subscription.Status = SubscriptionStatus.Active;
            subscription.ModifiedAt = DateTime.UtcNow;
        }

        await _context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Shared by every add-on path: finds the add-on by Stripe subscription id, returns quietly if
    /// there is none, and otherwise saves the new status.
    /// </summary>
    private async Task UpdateAddOnAsync(string stripeSubscriptionId, AddOnStatus status, DateTime? periodEnd,
        CancellationToken cancellationToken)
    {
        var addOn = await _context.TenantAddOns
            .FirstOrDefaultAsync(a => a.StripeSubscriptionId == stripeSubscriptionId, cancellationToken);

        if (addOn is null)
        {
            return;
        }

        var now = DateTime.UtcNow;
        // Like ApplyPastDueTransition, this keeps the first past-due time across repeats and
        // clears it for any other status.
        addOn.PastDueSince = status == AddOnStatus.PastDue ? addOn.PastDueSince ?? now : null;

        // CanceledAt is stamped only on the transition into Canceled, so a repeated deletion keeps
        // the original time.
        if (status == AddOnStatus.Canceled && addOn.Status != AddOnStatus.Canceled)
        {
            addOn.CanceledAt = now;
        }

        addOn.Status = status;

        // A null periodEnd, as passed by the invoice and deletion paths, leaves the stored period
        // end unchanged.
        if (periodEnd.HasValue)
        {
            addOn.CurrentPeriodEnd = periodEnd;
        }

        addOn.ModifiedAt = now;

        await _context.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Any status not listed, such as canceled, incomplete_expired or paused, maps to Canceled.
    /// </summary>
    private static AddOnStatus MapStripeAddOnStatus(string status) => status switch
    {
        "active" => AddOnStatus.Active,
        "trialing" => AddOnStatus.Trialing,
        "past_due" or "unpaid" => AddOnStatus.PastDue,
        "incomplete" => AddOnStatus.PendingPayment,
        _ => AddOnStatus.Canceled
    };

    /// <summary>
    /// Unlisted statuses such as incomplete or paused map to Suspended.
    /// </summary>
    private static SubscriptionStatus MapStripeSubscriptionStatus(string status) => status switch
    {
        "active" => SubscriptionStatus.Active,
        "trialing" => SubscriptionStatus.Trialing,
        "past_due" => SubscriptionStatus.PastDue,
        "unpaid" => SubscriptionStatus.PastDue,
        "canceled" => SubscriptionStatus.Canceled,
        "incomplete_expired" => SubscriptionStatus.Canceled,
        _ => SubscriptionStatus.Suspended
    };

    private static SubscriptionInvoiceStatus MapStripeInvoiceStatus(string status) => status switch
    {
        "draft" => SubscriptionInvoiceStatus.Draft,
        "open" => SubscriptionInvoiceStatus.Open,
        "paid" => SubscriptionInvoiceStatus.Paid,
        "uncollectible" => SubscriptionInvoiceStatus.Uncollectible,
        "void" => SubscriptionInvoiceStatus.Void,
        _ => SubscriptionInvoiceStatus.Open
    };
}
