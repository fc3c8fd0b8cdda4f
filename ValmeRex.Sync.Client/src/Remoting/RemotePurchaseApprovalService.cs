using System.CodeDom.Compiler;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemotePurchaseApprovalService : ValmeRex.Services.Interfaces.IPurchaseApprovalService
{
    private const string Service = "PurchaseApprovalService";
    private readonly RemoteServiceInvoker _invoker;

    public RemotePurchaseApprovalService(RemoteServiceInvoker invoker) => _invoker = invoker;

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.PurchaseRequisitionDto>>> GetRequisitionsAsync(System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.PurchaseRequisitionDto>>(Service, "GetRequisitionsAsync", RemoteServiceInvoker.NoArguments, ct);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.PurchaseRequisitionDto>> GetRequisitionByIdAsync(System.Guid id, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.PurchaseRequisitionDto>(Service, "GetRequisitionByIdAsync", new System.Collections.Generic.Dictionary<string, object> { ["id"] = id }, ct);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.PurchaseRequisitionDto>> CreateRequisitionAsync(ValmeRex.Services.DTOs.PurchaseRequisitionDto dto, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.PurchaseRequisitionDto>(Service, "CreateRequisitionAsync", new System.Collections.Generic.Dictionary<string, object> { ["dto"] = dto }, ct);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.PurchaseRequisitionDto>> UpdateRequisitionAsync(System.Guid id, ValmeRex.Services.DTOs.PurchaseRequisitionDto dto, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.PurchaseRequisitionDto>(Service, "UpdateRequisitionAsync", new System.Collections.Generic.Dictionary<string, object> { ["id"] = id, ["dto"] = dto }, ct);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult> DeleteRequisitionAsync(System.Guid id, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeleteRequisitionAsync", new System.Collections.Generic.Dictionary<string, object> { ["id"] = id }, ct);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.PurchaseApprovalDto>> ApproveOrRejectAsync(ValmeRex.Services.DTOs.PurchaseApprovalDto dto, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.PurchaseApprovalDto>(Service, "ApproveOrRejectAsync", new System.Collections.Generic.Dictionary<string, object> { ["dto"] = dto }, ct);
    }
}
