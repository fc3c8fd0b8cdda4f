using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteClinicalTemplateService : ValmeRexalTemplateService
{
    private const string Service = "ClinicalTemplateService";

    private readonly RemoteServiceInvoker _invoker;

    public RemoteClinicalTemplateService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<ClinicalTemplateDto>>> GetAllAsync(CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<ClinicalTemplateDto>>(Service, "GetAllAsync", RemoteServiceInvoker.NoArguments, ct);
    }

    public Task<OperationResult<IEnumerable<ClinicalTemplateDto>>> GetByCategoryAsync(string category, CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<ClinicalTemplateDto>>(Service, "GetByCategoryAsync", new Dictionary<string, object?> { [nameof(category)] = category }, ct);
    }

    public Task<OperationResult<ClinicalTemplateDto>> GetByIdAsync(Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync<ClinicalTemplateDto>(Service, "GetByIdAsync", new Dictionary<string, object?> { [nameof(id)] = id }, ct);
    }

    public Task<OperationResult<ClinicalTemplateDto>> CreateOrUpdateAsync(ClinicalTemplateCreateUpdateDto dto, CancellationToken ct)
    {
        return _invoker.InvokeAsync<ClinicalTemplateDto>(Service, "CreateOrUpdateAsync", new Dictionary<string, object?> { [nameof(dto)] = dto }, ct);
    }

    public Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeleteAsync", new Dictionary<string, object?> { [nameof(id)] = id }, ct);
    }
}
