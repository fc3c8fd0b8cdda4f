/*
 * Declares the outbound payment-gateway contract: customers, checkout and portal sessions,
 * subscription price changes, cancellation and reactivation, plan prices, portal setup, and
 * webhook handling. Gateway objects are named by plain strings. CreateCustomerAsync returns a
 * string, and later calls take a stripeCustomerId string. Unlike most interfaces here, it has no
 * RemoteService attribute.
 */
namespace ValmeRex.Services.Interfaces;

public interface IBillingGatewayService
{
    Task<string> CreateCustomerAsync(string name, string email, CancellationToken cancellationToken = default);
    Task UpdateCustomerAsync(string stripeCustomerId, string name, string email, CancellationToken cancellationToken = default);
    Task<string> CreateCheckoutSessionAsync(string stripeCustomerId, string priceId, string successUrl,
        string cancelUrl, IDictionary<string, string> metadata, CancellationToken cancellationToken = default);
    Task ChangeSubscriptionPriceAsync(string stripeSubscriptionId, string priceId, CancellationToken cancellationToken = default);
    Task<string> CreatePortalSessionAsync(string stripeCustomerId, string returnUrl, CancellationToken cancellationToken = default);
    Task CancelSubscriptionAsync(string stripeSubscriptionId, CancellationToken cancellationToken = default);
    Task ScheduleCancellationAsync(string stripeSubscriptionId, CancellationToken cancellationToken = default);
    Task ReactivateSubscriptionAsync(string stripeSubscriptionId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a string, while CreateCheckoutSessionAsync and ChangeSubscriptionPriceAsync take the
    /// price as a priceId string.
    /// </summary>
    Task<string> EnsurePlanPriceAsync(StripePlanPrice price, CancellationToken cancellationToken = default);
    Task PublishPortalConfigurationAsync(IReadOnlyList<StripePortalPlan> plans, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes the raw payload and the signature header as separate strings, and it is the only
    /// member here that returns an OperationResult.
    /// </summary>
    Task<OperationResult> ProcessWebhookAsync(string payload, string signatureHeader, CancellationToken cancellationToken = default);
}
