using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteClinicManagementService : ValmeRexManagementService
{
    private const string Service = "ClinicManagementService";

    private readonly RemoteServiceInvoker _invoker;

    public RemoteClinicManagementService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<TenantDto>> GetCurrentClinicAsync(Guid actorUserId, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<TenantDto>(Service, "GetCurrentClinicAsync", new Dictionary<string, object?> { [nameof(actorUserId)] = actorUserId }, cancellationToken);
    }

    public Task<OperationResult<TenantDto>> UpdateCurrentClinicAsync(TenantUpdateDto dto, Guid actorUserId, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<TenantDto>(Service, "UpdateCurrentClinicAsync", new Dictionary<string, object?> { [nameof(dto)] = dto, [nameof(actorUserId)] = actorUserId }, cancellationToken);
    }

    public Task<OperationResult> DeleteCurrentClinicAsync(string confirmationKey, Guid actorUserId, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync(Service, "DeleteCurrentClinicAsync", new Dictionary<string, object?> { [nameof(confirmationKey)] = confirmationKey, [nameof(actorUserId)] = actorUserId }, cancellationToken);
    }
}
