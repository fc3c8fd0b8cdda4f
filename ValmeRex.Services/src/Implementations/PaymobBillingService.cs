using System.Text.Json;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// A clinic that is <b>already running</b> buys a plan from within the app through Paymob's
/// Unified Checkout. The payment carries the invoice's reference, and when Paymob reports it
/// the invoice is paid and the clinic's <c>CurrentPeriodEnd</c> moves to the end of the
/// period paid for.
/// </summary>
/// <remarks>
/// Only <b>Egyptian pounds</b> pay this way; a plan priced in any other currency is refused here.
/// </remarks>
public class PaymobBillingService : IPaymobBillingService
{
    /// <summary>
    /// The path Paymob calls back on. Its <c>hmac</c> query parameter is verified with
    /// <see cref="PaymobHmac.IsValidTransaction"/>.
    /// </summary>
    public const string CallbackPath = "/webhooks/paymob";

    /// <summary>
    /// The key the invoice's reference is round-tripped under in the intention's extras.
    /// </summary>
    public const string ReferenceExtraKey = "valmerex_reference";

    /// <summary>The only currency collected through Paymob.</summary>
    public const string Currency = "EGP";

    /// <summary>
    /// Keeps the reference inside Paymob's "up to 64 characters" and marks it as
    /// ours. A GUID is 32 characters; with the prefix there are 40.
    /// </summary>
    private const string ReferencePrefix = "valmerex-";

    private readonly ServerDbContext _context;
    private readonly IPaymobClient _client;
    private readonly PaymobOptions _options;
    private readonly TenantInvitationOptions _publicAddress;
    private readonly ILogger<PaymobBillingService> _logger;

    public PaymobBillingService(
        ServerDbContext context,
        IPaymobClient client,
        IOptions<PaymobOptions> options,
        IOptions<TenantInvitationOptions> publicAddress,
        ILogger<PaymobBillingService>? logger = null)
    {
        _context = context;
        _client = client;
        _options = options.Value;
        _publicAddress = publicAddress.Value;
        _logger = logger ?? NullLogger<PaymobBillingService>.Instance;
    }

    /// <inheritdoc />
    public bool IsConfigured => _options.IsConfigured;

    /// <summary>Whether a plan carries Egyptian pounds and therefore pays through Paymob.</summary>
    public static bool Collects(SubscriptionPlan plan) => Collects(plan.Currency);

    /// <summary>Whether a currency code is the one Paymob collects. Case-insensitive.</summary>
    public static bool Collects(string? currency)
        => string.Equals(currency?.Trim(), Currency, StringComparison.OrdinalIgnoreCase);

    /// <inheritdoc />
    public async Task<OperationResult<string>> StartCheckoutAsync(
        Guid tenantId,
        Guid subscriptionPlanId,
        string billingInterval,
        string returnUrl,
        CancellationToken cancellationToken = default)
    {
        try
        {
            if (!IsConfigured)
            {
                return OperationResult<string>.Failure(
                    "Paymob isn't configured. Set the Paymob keys, HMAC secret and integration IDs on the server.");
            }

            // The absolute address Paymob calls back on. Without it the charge would go
            // through and nobody would ever be told.
            var callbackUrl = TenantInvitationLinks.PublicUrl(_publicAddress.PublicBaseUrl, CallbackPath);
            // Paymob can only call an absolute address; a result still starting with '/' is a bare
            // relative path, so checkout stops before anything is created.
            if (callbackUrl.StartsWith('/'))
            {
                return OperationResult<string>.Failure(
                    "Set Invitations:PublicBaseUrl on the server so Paymob can report payments.");
            }

            // Global query filters are bypassed here, so the soft-delete check is done by hand in
            // the predicate.
            var tenant = await _context.Tenants
                .IgnoreQueryFilters()
                .AsNoTracking()
                .FirstOrDefaultAsync(t => t.Id == tenantId && !t.IsDeleted, cancellationToken);
            if (tenant is null)
            {
                return NotFound("Clinic");
            }

            var plan = await _context.SubscriptionPlans
                .AsNoTracking()
                .FirstOrDefaultAsync(p => p.Id == subscriptionPlanId && !p.IsDeleted, cancellationToken);
            if (plan is null)
            {
                return NotFound("SubscriptionPlan");
            }

            if (!Collects(plan))
            {
                return OperationResult<string>.Failure(
                    $"Plan '{plan.Name}' isn't priced in EGP, so it can't be paid through Paymob.");
            }

            var interval = SubscriptionPlanChanges.ParseInterval(billingInterval);
            var price = PrepaidPeriods.Price(plan, interval);
            // A zero or negative price for the chosen interval is refused before any intention
            // exists at Paymob.
            if (price <= 0)
            {
                return OperationResult<string>.Failure($"Plan '{plan.Name}' has no {billingInterval} price.");
            }

            // Tracked, not AsNoTracking, because a new row may be added below and is saved
            // together with the invoice.
            var subscription = await _context.TenantSubscriptions
                .Include(s => s.SubscriptionPlan)
                .FirstOrDefaultAsync(s => s.ClinicTenantId == tenantId, cancellationToken);

            // A clinic on a live card subscription is already billed on every renewal, so a
            // one-time Paymob payment would bill the same days twice.
            if (subscription is not null
                && subscription.StripeSubscriptionId is { Length: > 0 }
                && subscription.Status is not SubscriptionStatus.Canceled)
            {
                return OperationResult<string>.Failure(
                    "The clinic pays through a card subscription. Change its plan from Manage billing.");
            }

            // Paymob sends the receipt to the clinic owner.
            var owner = await ClinicAdministrators.FindOwnerAsync(_context, tenantId, cancellationToken);
            var email = owner?.Email;
            if (string.IsNullOrEmpty(email))
            {
                return OperationResult<string>.Failure(
                    "Add an email address to the clinic administrator's account first; Paymob sends the receipt there.");
            }
            // The owner can't be null here, because an empty email, including a missing owner, has
            // already returned.
            var (first, last) = SplitName(owner!.DisplayName, tenant.Name);

            // A clinic with no subscription row gets one as Suspended; it is only written by the
            // SaveChanges below, together with the invoice.
            subscription ??= _context.TenantSubscriptions.Add(new TenantSubscription
            {
                ClinicTenantId = tenantId,
                SubscriptionPlanId = plan.Id,
                Status = SubscriptionStatus.Suspended,
                CreatedAt = DateTime.UtcNow,
            }).Entity;

            // The invoice id is fixed before the intention so the same reference goes to Paymob
            // and into the invoice. "N" gives 32 hex digits, and with the prefix that makes 40
            // characters.
            var invoiceId = Guid.NewGuid();
            var reference = ReferencePrefix + invoiceId.ToString("N");

            // The intention is created before anything is saved, so a refused request throws into
            // the catch and leaves no open invoice or new subscription in the database.
            var result = await _client.CreateIntentionAsync(new PaymobIntention(
                AmountCents: MinorUnits(price),
                Currency: Currency,
                ItemName: $"ValmeRex {plan.Name} ({(interval == SubscriptionBillingInterval.Annual ? "1 year" : "1 month")})",
                Reference: reference,
                FirstName: first,
                LastName: last,
                Email: email!,
                Phone: "NA",
                NotificationUrl: callbackUrl,
                RedirectionUrl: returnUrl), cancellationToken);

            // Only a provisional period; it is computed again from the actual payment time when
            // the callback arrives.
            var (start, end) = PrepaidPeriods.Next(subscription, subscription.SubscriptionPlan, plan, interval, DateTime.UtcNow);

            _context.SubscriptionInvoices.Add(new SubscriptionInvoice
            {
                Id = invoiceId,
                TenantSubscriptionId = subscription.Id,

                // The reference, not the intention id, is what the callback is matched on.
                StripeInvoiceId = reference,
                Provider = BillingProvider.Paymob,
                SubscriptionPlanId = plan.Id,
                BillingInterval = interval,
                AmountDue = price,
                AmountPaid = 0m,
                Currency = Currency,
                Status = SubscriptionInvoiceStatus.Open,
                PeriodStart = start,
                PeriodEnd = end,
            });

            await _context.SaveChangesAsync(cancellationToken);

            return OperationResult<string>.Success(result.CheckoutUrl);
        }
        catch (Exception ex)
        {
            // Paymob refusals thrown by the client end up here, and their message reaches the
            // caller.
            return OperationResult<string>.Failure(ex.Message);
        }
    }

    /// <inheritdoc />
    public async Task<OperationResult> ProcessCallbackAsync(
        string payload,
        string hmac,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Invalid JSON throws JsonException, which the first catch turns into its own failure.
            using var document = JsonDocument.Parse(payload);
            var root = document.RootElement;

            if (!root.TryGetProperty("obj", out var transaction) || transaction.ValueKind != JsonValueKind.Object)
            {
                return OperationResult.Failure("Not a Paymob transaction callback.");
            }

            // The signature is checked before any field is trusted. Only the fixed transaction
            // fields in PaymobHmac are signed, so "type" outside "obj" is not among them.
            if (!PaymobHmac.IsValidTransaction(transaction, hmac, _options.HmacSecret))
            {
                return OperationResult.Failure("The Paymob signature doesn't match.");
            }

            // Callbacks of another type are acknowledged without change, and a missing "type" is
            // treated as a transaction.
            if (root.TryGetProperty("type", out var type) && type.GetString() is { } t
                && !string.Equals(t, "TRANSACTION", StringComparison.OrdinalIgnoreCase))
            {
                return OperationResult.Success();
            }

            var reference = FindReference(transaction);
            // A transaction carrying no reference isn't one of these payments, so it is
            // acknowledged and ignored.
            if (reference is null)
            {
                return OperationResult.Success();
            }

            var invoice = await _context.SubscriptionInvoices
                .FirstOrDefaultAsync(i => i.StripeInvoiceId == reference && i.Provider == BillingProvider.Paymob,
                    cancellationToken);
            if (invoice is null)
            {
                _logger.LogWarning("Paymob reported order {Reference}, which matches no subscription payment.", reference);
                return OperationResult.Success();
            }

            // ToString keeps the id's JSON text whether Paymob sends it as a number or a string.
            var providerTransactionId = transaction.TryGetProperty("id", out var txnId) ? txnId.ToString() : null;

            // Checked before "success", so a transaction flagged both successful and refunded
            // counts as a refund. Only a Paid invoice changes; Open or already Void invoices
            // stay as they are, so repeats do nothing. The subscription's dates are left
            // untouched.
            if (Flag(transaction, "is_refunded") || Flag(transaction, "is_voided"))
            {
                if (invoice.Status == SubscriptionInvoiceStatus.Paid)
                {
                    invoice.Status = SubscriptionInvoiceStatus.Void;
                    invoice.ModifiedAt = DateTime.UtcNow;
                    await _context.SaveChangesAsync(cancellationToken);

                    _logger.LogWarning(
                        "Paymob payment {Reference} for clinic subscription {SubscriptionId} was refunded or voided.",
                        reference, invoice.TenantSubscriptionId);
                }
                return OperationResult.Success();
            }

            // A declined or pending payment is acknowledged and the invoice stays Open, so a later
            // successful callback can still pay it.
            if (!Flag(transaction, "success") || Flag(transaction, "pending"))
            {
                return OperationResult.Success();
            }

            // A repeated success callback must not extend the period a second time.
            if (invoice.Status == SubscriptionInvoiceStatus.Paid)
            {
                return OperationResult.Success();
            }

            // The amount and currency paid must be the ones the invoice asked for.
            var paid = transaction.TryGetProperty("amount_cents", out var cents) && cents.TryGetInt64(out var c)
                ? c
                : -1;
            var currency = transaction.TryGetProperty("currency", out var cur) ? cur.GetString() : null;

            // A missing or non-integer amount_cents becomes -1 and never matches. An invoice of
            // 1,500.00 EGP needs exactly 150000. On a mismatch the invoice stays Open.
            if (paid != MinorUnits(invoice.AmountDue) || !Collects(currency))
            {
                _logger.LogError(
                    "Paymob payment {Reference} was {Amount} {Currency}; the invoice asks {Due} EGP.",
                    reference, paid, currency, invoice.AmountDue);
                return OperationResult.Failure("The paid amount doesn't match the invoice.");
            }

            await ApplyPaymentAsync(invoice, providerTransactionId, cancellationToken);
            return OperationResult.Success();
        }
        catch (JsonException)
        {
            return OperationResult.Failure("The Paymob callback isn't valid JSON.");
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Marks the invoice paid, switches the subscription to the invoice's plan and interval
    /// when they differ, and extends it to the end of the paid period.
    /// </summary>
    private async Task ApplyPaymentAsync(
        SubscriptionInvoice invoice,
        string? transactionId,
        CancellationToken cancellationToken)
    {
        // FirstAsync throws if the row is gone; the caller's catch turns that into a failure.
        var subscription = await _context.TenantSubscriptions
            .Include(s => s.SubscriptionPlan)
            .FirstAsync(s => s.Id == invoice.TenantSubscriptionId, cancellationToken);

        var plan = await _context.SubscriptionPlans.FirstAsync(p => p.Id == invoice.SubscriptionPlanId, cancellationToken);
        // A null interval on the invoice falls back to the enum's default value.
        var interval = invoice.BillingInterval.GetValueOrDefault();

        var now = DateTime.UtcNow;
        // Computed before the plan switch below, while SubscriptionPlan still holds the plan the
        // clinic was on.
        var (start, end) = PrepaidPeriods.Next(subscription, subscription.SubscriptionPlan, plan, interval, now);

        // A renewal on the same plan and interval leaves the subscription's plan as it is.
        if (subscription.SubscriptionPlanId != plan.Id || subscription.BillingInterval != interval)
        {
            await SubscriptionPlanChanges.ApplyAsync(_context, subscription, plan, interval, cancellationToken);
        }

        // A paid period clears any pending cancellation, past-due mark and sent renewal reminder.
        subscription.Status = SubscriptionStatus.Active;
        subscription.CurrentPeriodEnd = end;
        subscription.CancelAtPeriodEnd = false;
        subscription.CanceledAt = null;
        subscription.PastDueSince = null;
        subscription.RenewalReminderSentAt = null;
        subscription.ModifiedAt = now;

        invoice.Status = SubscriptionInvoiceStatus.Paid;
        invoice.AmountPaid = invoice.AmountDue;
        invoice.PaidAt = now;
        // Replaces the provisional period stored at checkout with the one computed at payment
        // time.
        invoice.PeriodStart = start;
        invoice.PeriodEnd = end;
        invoice.ProviderTransactionId = transactionId;
        invoice.ModifiedAt = now;

        // One save commits the subscription and the invoice together.
        await _context.SaveChangesAsync(cancellationToken);
    }

    // --- reading the callback ------------------------------------------------------

    /// <summary>
    /// The invoice reference: <c>order.merchant_order_id</c> when present, otherwise the
    /// value round-tripped in <c>payment_key_claims.extra</c>.
    /// </summary>
    private static string? FindReference(JsonElement transaction)
    {
        // An empty merchant_order_id falls through to the reference in the extras.
        if (transaction.TryGetProperty("order", out var order)
            && order.ValueKind == JsonValueKind.Object
            && order.TryGetProperty("merchant_order_id", out var merchantOrderId)
            && merchantOrderId.ValueKind == JsonValueKind.String
            && merchantOrderId.GetString() is { Length: > 0 } fromOrder)
        {
            return fromOrder;
        }

        // The extras are the ones PaymobClient sends under ReferenceExtraKey alongside
        // special_reference.
        if (transaction.TryGetProperty("payment_key_claims", out var claims)
            && claims.ValueKind == JsonValueKind.Object
            && claims.TryGetProperty("extra", out var extra)
            && extra.ValueKind == JsonValueKind.Object
            && extra.TryGetProperty(ReferenceExtraKey, out var reference)
            && reference.ValueKind == JsonValueKind.String)
        {
            return reference.GetString();
        }

        return null;
    }

    /// <summary>
    /// Only a JSON true counts; a string "true", a 1 or a missing field is false.
    /// </summary>
    private static bool Flag(JsonElement transaction, string name)
        => transaction.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.True;

    /// <summary>Paymob wants a first and last name; an owner is stored as one string.</summary>
    private static (string First, string Last) SplitName(string displayName, string clinicName)
    {
        // A blank display name falls back to the clinic name.
        var name = string.IsNullOrWhiteSpace(displayName) ? clinicName : displayName.Trim();
        var space = name.IndexOf(' ');
        // A name with no space is sent as both first and last name. For example, "Mona Adel Saleh"
        // gives ("Mona", "Adel Saleh").
        return space <= 0
            ? (name, name)
            : (name[..space], name[(space + 1)..].Trim());
    }

    /// <summary>
    /// Egyptian pounds in whole piastres — <c>20.00</c> EGP is <c>2000</c>, rounded half away from zero.
    /// </summary>
    private static long MinorUnits(decimal amount)
        => (long)Math.Round(amount * 100m, MidpointRounding.AwayFromZero);

    private static OperationResult<string> NotFound(string entity)
    {
        var result = new OperationResult<string>();
        result.AddNotFoundError(entity);
        return result;
    }
}
