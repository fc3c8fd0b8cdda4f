using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteDrugFormularyService : IDrugFormularyService
{
    private const string Service = "DrugFormularyService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteDrugFormularyService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<DrugFormularyDto>>> GetFormulariesAsync(CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<DrugFormularyDto>>(Service, "GetFormulariesAsync", RemoteServiceInvoker.NoArguments, ct);
    }

    public Task<OperationResult<DrugFormularyDto>> GetFormularyByIdAsync(global::System.Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync<DrugFormularyDto>(Service, "GetFormularyByIdAsync", new Dictionary<string, object?>
        {
            ["id"] = id,
        }, ct);
    }

    public Task<OperationResult<DrugFormularyDto>> CreateFormularyAsync(DrugFormularyDto dto, CancellationToken ct)
    {
        return _invoker.InvokeAsync<DrugFormularyDto>(Service, "CreateFormularyAsync", new Dictionary<string, object?>
        {
            ["dto"] = dto,
        }, ct);
    }

    public Task<OperationResult<DrugFormularyDto>> UpdateFormularyAsync(global::System.Guid id, DrugFormularyDto dto, CancellationToken ct)
    {
        return _invoker.InvokeAsync<DrugFormularyDto>(Service, "UpdateFormularyAsync", new Dictionary<string, object?>
        {
            ["id"] = id,
            ["dto"] = dto,
        }, ct);
    }

    public Task<OperationResult> DeleteFormularyAsync(global::System.Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeleteFormularyAsync", new Dictionary<string, object?>
        {
            ["id"] = id,
        }, ct);
    }

    public Task<OperationResult<IEnumerable<FormularyItemDto>>> GetFormularyItemsAsync(global::System.Guid formularyId, CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<FormularyItemDto>>(Service, "GetFormularyItemsAsync", new Dictionary<string, object?>
        {
            ["formularyId"] = formularyId,
        }, ct);
    }

    public Task<OperationResult<FormularyItemDto>> CreateItemAsync(FormularyItemDto dto, CancellationToken ct)
    {
        return _invoker.InvokeAsync<FormularyItemDto>(Service, "CreateItemAsync", new Dictionary<string, object?>
        {
            ["dto"] = dto,
        }, ct);
    }

    public Task<OperationResult<FormularyItemDto>> UpdateItemAsync(global::System.Guid id, FormularyItemDto dto, CancellationToken ct)
    {
        return _invoker.InvokeAsync<FormularyItemDto>(Service, "UpdateItemAsync", new Dictionary<string, object?>
        {
            ["id"] = id,
            ["dto"] = dto,
        }, ct);
    }

    public Task<OperationResult> DeleteItemAsync(global::System.Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeleteItemAsync", new Dictionary<string, object?>
        {
            ["id"] = id,
        }, ct);
    }
}
