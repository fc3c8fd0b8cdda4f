using System.CodeDom.Compiler;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteRecallCampaignService : ValmeRex.Services.Interfaces.IRecallCampaignService
{
    private const string Service = "RecallCampaignService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteRecallCampaignService(RemoteServiceInvoker invoker) => _invoker = invoker;

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.RecallCampaignDto>>> GetAllAsync(System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.RecallCampaignDto>>(Service, "GetAllAsync", RemoteServiceInvoker.NoArguments, ct);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.RecallCampaignDto>> GetByIdAsync(System.Guid id, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.RecallCampaignDto>(Service, "GetByIdAsync", new System.Collections.Generic.Dictionary<string, object> { ["id"] = id }, ct);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<ValmeRex.Services.DTOs.RecallCampaignDto>> CreateOrUpdateAsync(ValmeRex.Services.DTOs.RecallCampaignCreateUpdateDto dto, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<ValmeRex.Services.DTOs.RecallCampaignDto>(Service, "CreateOrUpdateAsync", new System.Collections.Generic.Dictionary<string, object> { ["dto"] = dto }, ct);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult> DeleteAsync(System.Guid id, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeleteAsync", new System.Collections.Generic.Dictionary<string, object> { ["id"] = id }, ct);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.PatientRecallDto>>> GetPatientRecallsAsync(System.Guid campaignId, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync<System.Collections.Generic.IEnumerable<ValmeRex.Services.DTOs.PatientRecallDto>>(Service, "GetPatientRecallsAsync", new System.Collections.Generic.Dictionary<string, object> { ["campaignId"] = campaignId }, ct);
    }

    public System.Threading.Tasks.Task<ValmeRex.Services.OperationResult> GenerateRecallsAsync(System.Guid campaignId, System.Threading.CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "GenerateRecallsAsync", new System.Collections.Generic.Dictionary<string, object> { ["campaignId"] = campaignId }, ct);
    }
}
