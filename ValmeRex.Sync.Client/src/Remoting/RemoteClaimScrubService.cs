using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteClaimScrubService : IClaimScrubService
{
    private const string Service = "ClaimScrubService";

    private readonly RemoteServiceInvoker _invoker;

    public RemoteClaimScrubService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<ClaimScrubRuleDto>>> GetRulesAsync(CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<ClaimScrubRuleDto>>(Service, "GetRulesAsync", RemoteServiceInvoker.NoArguments, ct);
    }

    public Task<OperationResult<ClaimScrubRuleDto>> CreateOrUpdateRuleAsync(ClaimScrubRuleCreateUpdateDto dto, CancellationToken ct)
    {
        return _invoker.InvokeAsync<ClaimScrubRuleDto>(Service, "CreateOrUpdateRuleAsync", new Dictionary<string, object?> { [nameof(dto)] = dto }, ct);
    }

    public Task<OperationResult> DeleteRuleAsync(Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeleteRuleAsync", new Dictionary<string, object?> { [nameof(id)] = id }, ct);
    }

    public Task<OperationResult<IEnumerable<ClaimScrubLogDto>>> ScrubClaimAsync(Guid insuranceClaimId, CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<ClaimScrubLogDto>>(Service, "ScrubClaimAsync", new Dictionary<string, object?> { [nameof(insuranceClaimId)] = insuranceClaimId }, ct);
    }

    public Task<OperationResult<IEnumerable<ClaimScrubLogDto>>> GetLogsAsync(Guid insuranceClaimId, CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<ClaimScrubLogDto>>(Service, "GetLogsAsync", new Dictionary<string, object?> { [nameof(insuranceClaimId)] = insuranceClaimId }, ct);
    }
}
