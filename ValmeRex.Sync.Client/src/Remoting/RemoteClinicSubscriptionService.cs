using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteClinicSubscriptionService : ValmeRexSubscriptionService
{
    private const string Service = "ClinicSubscriptionService";

    private readonly RemoteServiceInvoker _invoker;

    public RemoteClinicSubscriptionService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<ClinicSubscriptionDto>> GetAsync(Guid tenantId, Guid actorUserId, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ClinicSubscriptionDto>(Service, "GetAsync", new Dictionary<string, object?> { [nameof(tenantId)] = tenantId, [nameof(actorUserId)] = actorUserId }, cancellationToken);
    }

    public Task<OperationResult<string>> StartCheckoutAsync(Guid tenantId, Guid subscriptionPlanId, string billingInterval, Guid actorUserId, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<string>(Service, "StartCheckoutAsync", new Dictionary<string, object?> { [nameof(tenantId)] = tenantId, [nameof(subscriptionPlanId)] = subscriptionPlanId, [nameof(billingInterval)] = billingInterval, [nameof(actorUserId)] = actorUserId }, cancellationToken);
    }

    public Task<OperationResult<string>> OpenBillingPortalAsync(Guid tenantId, Guid actorUserId, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<string>(Service, "OpenBillingPortalAsync", new Dictionary<string, object?> { [nameof(tenantId)] = tenantId, [nameof(actorUserId)] = actorUserId }, cancellationToken);
    }
}
