using System;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Clinic-side status read + self-serve Checkout/portal initiation.
/// Every operation takes the tenant via <paramref name="tenantId"/> and
/// the calling user via <paramref name="actorUserId"/>.
/// </summary>
[RemoteService(RemoteAccess.AnyClinicUser)]
public interface ValmeRexSubscriptionService
{
    /// <summary>
    /// Reads the tenant's subscription status for the calling user.
    /// </summary>
    Task<OperationResult<ClinicSubscriptionDto>> GetAsync(
        Guid tenantId, [RemoteCaller] Guid actorUserId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Starts a Checkout for <paramref name="subscriptionPlanId"/>
    /// /<paramref name="billingInterval"/> and returns the URL to redirect to.
    /// </summary>
    Task<OperationResult<string>> StartCheckoutAsync(
        Guid tenantId, Guid subscriptionPlanId, string billingInterval,
        [RemoteCaller] Guid actorUserId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike StartCheckoutAsync, this needs no plan or billing interval, only the tenant and the
    /// caller.
    /// </summary>
    Task<OperationResult<string>> OpenBillingPortalAsync(
        Guid tenantId, [RemoteCaller] Guid actorUserId,
        CancellationToken cancellationToken = default);
}
