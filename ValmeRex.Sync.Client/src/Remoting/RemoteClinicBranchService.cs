using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteClinicBranchService : ValmeRexBranchService
{
    private const string Service = "ClinicBranchService";

    private readonly RemoteServiceInvoker _invoker;

    public RemoteClinicBranchService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<ClinicBranchDto>>> GetBranchesAsync(CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<IEnumerable<ClinicBranchDto>>(Service, "GetBranchesAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
    }

    public Task<OperationResult<List<ClinicBranchDto>>> GetActiveBranchesAsync(CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<List<ClinicBranchDto>>(Service, "GetActiveBranchesAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
    }

    public Task<OperationResult<ClinicBranchDto>> GetBranchByIdAsync(Guid id, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ClinicBranchDto>(Service, "GetBranchByIdAsync", new Dictionary<string, object?> { [nameof(id)] = id }, cancellationToken);
    }

    public Task<OperationResult<ClinicBranchDto>> CreateBranchAsync(ClinicBranchDto dto, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ClinicBranchDto>(Service, "CreateBranchAsync", new Dictionary<string, object?> { [nameof(dto)] = dto }, cancellationToken);
    }

    public Task<OperationResult<ClinicBranchDto>> UpdateBranchAsync(Guid id, ClinicBranchDto dto, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ClinicBranchDto>(Service, "UpdateBranchAsync", new Dictionary<string, object?> { [nameof(id)] = id, [nameof(dto)] = dto }, cancellationToken);
    }

    public Task<OperationResult> DeleteBranchAsync(Guid id, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync(Service, "DeleteBranchAsync", new Dictionary<string, object?> { [nameof(id)] = id }, cancellationToken);
    }
}
