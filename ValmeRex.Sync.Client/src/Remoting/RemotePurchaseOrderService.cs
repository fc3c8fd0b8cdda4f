using System.CodeDom.Compiler;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemotePurchaseOrderService : ValmeRex.Services.Interfaces.IPurchaseOrderService
{
    private const string Service = "PurchaseOrderService";
    private readonly RemoteServiceInvoker _invoker;

    public RemotePurchaseOrderService(RemoteServiceInvoker invoker) => _invoker = invoker;

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.PurchaseOrderDto>>> GetAllAsync(System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.PurchaseOrderDto>>(Service, "GetAllAsync", RemoteServiceInvoker.NoArguments, ct);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.PurchaseOrderDto>> GetByIdAsync(System.Guid id, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.PurchaseOrderDto>(Service, "GetByIdAsync", new System.Collections.Generic.Dictionary<string, object> { ["id"] = id }, ct);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.PurchaseOrderDto>> CreateOrUpdateAsync(ValmeRex.Services.DTOs.PurchaseOrderCreateUpdateDto dto, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.PurchaseOrderDto>(Service, "CreateOrUpdateAsync", new System.Collections.Generic.Dictionary<string, object> { ["dto"] = dto }, ct);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult> ApproveAsync(System.Guid id, string approvedBy, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "ApproveAsync", new System.Collections.Generic.Dictionary<string, object> { ["id"] = id, ["approvedBy"] = approvedBy }, ct);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult> ReceiveOrderAsync(System.Guid id, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "ReceiveOrderAsync", new System.Collections.Generic.Dictionary<string, object> { ["id"] = id }, ct);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult> DeleteAsync(System.Guid id, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeleteAsync", new System.Collections.Generic.Dictionary<string, object> { ["id"] = id }, ct);
    }
}
