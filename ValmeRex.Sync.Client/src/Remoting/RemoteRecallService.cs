using System.CodeDom.Compiler;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteRecallService : ValmeRex.Services.Interfaces.IRecallService
{
    private const string Service = "RecallService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteRecallService(RemoteServiceInvoker invoker) => _invoker = invoker;

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<System.Collections.Generic.List<ValmeRex.Services.DTOs.RecallDueDto>>> GetDueAsync(int daysAhead, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<System.Collections.Generic.List<ValmeRex.Services.DTOs.RecallDueDto>>(Service, "GetDueAsync", new System.Collections.Generic.Dictionary<string, object> { ["daysAhead"] = daysAhead }, cancellationToken);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<System.Collections.Generic.List<ValmeRex.Services.DTOs.FollowUpDueDto>>> GetFollowUpsDueAsync(int daysAhead, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<System.Collections.Generic.List<ValmeRex.Services.DTOs.FollowUpDueDto>>(Service, "GetFollowUpsDueAsync", new System.Collections.Generic.Dictionary<string, object> { ["daysAhead"] = daysAhead }, cancellationToken);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult> SetStatusAsync(System.Guid recallId, ValmeRex.Data.Models.RecallStatus status, System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync(Service, "SetStatusAsync", new System.Collections.Generic.Dictionary<string, object> { ["recallId"] = recallId, ["status"] = status }, cancellationToken);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.RetentionDto>> GetRetentionAsync(System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.RetentionDto>(Service, "GetRetentionAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.RecallRunResultDto>> RunNowAsync(System.Threading.CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.RecallRunResultDto>(Service, "RunNowAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
    }
}
