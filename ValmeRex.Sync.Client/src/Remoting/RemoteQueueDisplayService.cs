using System.CodeDom.Compiler;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteQueueDisplayService : ValmeRex.Services.Interfaces.IQueueDisplayService
{
    private const string Service = "QueueDisplayService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteQueueDisplayService(RemoteServiceInvoker invoker) => _invoker = invoker;

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.QueueDisplayConfigDto>>> GetConfigsAsync(System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.QueueDisplayConfigDto>>(Service, "GetConfigsAsync", RemoteServiceInvoker.NoArguments, ct);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.QueueDisplayConfigDto>> CreateOrUpdateConfigAsync(ValmeRex.Services.DTOs.QueueDisplayConfigCreateUpdateDto dto, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.QueueDisplayConfigDto>(Service, "CreateOrUpdateConfigAsync", new System.Collections.Generic.Dictionary<string, object> { ["dto"] = dto }, ct);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult> DeleteConfigAsync(System.Guid id, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeleteConfigAsync", new System.Collections.Generic.Dictionary<string, object> { ["id"] = id }, ct);
    }
}
