using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteClinicalTranslationService : ValmeRexalTranslationService
{
    private const string Service = "ClinicalTranslationService";

    private readonly RemoteServiceInvoker _invoker;

    public RemoteClinicalTranslationService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<ClinicalTranslationDto>>> GetTranslationsAsync(string entityType, Guid entityId, CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<ClinicalTranslationDto>>(Service, "GetTranslationsAsync", new Dictionary<string, object?> { [nameof(entityType)] = entityType, [nameof(entityId)] = entityId }, ct);
    }

    public Task<OperationResult<ClinicalTranslationDto>> CreateOrUpdateAsync(ClinicalTranslationCreateUpdateDto dto, CancellationToken ct)
    {
        return _invoker.InvokeAsync<ClinicalTranslationDto>(Service, "CreateOrUpdateAsync", new Dictionary<string, object?> { [nameof(dto)] = dto }, ct);
    }

    public Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeleteAsync", new Dictionary<string, object?> { [nameof(id)] = id }, ct);
    }
}
