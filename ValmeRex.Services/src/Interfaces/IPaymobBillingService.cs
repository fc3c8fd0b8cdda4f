/*
 * Declares a billing integration that starts a tenant's subscription checkout and processes the
 * resulting callback.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ValmeRex.Services.Interfaces;

public interface IPaymobBillingService
{
    /// <summary>
    /// Exposes whether the integration is configured, as a read-only flag.
    /// </summary>
    bool IsConfigured { get; }
    Task<OperationResult<string?>> StartCheckoutAsync(Guid tenantId, Guid subscriptionPlanId, string billingInterval, string returnUrl, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes the raw callback payload and an optional hmac string.
    /// </summary>
    Task<OperationResult> ProcessCallbackAsync(string payload, string? hmac, CancellationToken cancellationToken = default);
}
