using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteClinicalSnippetService : ValmeRexalSnippetService
{
    private const string Service = "ClinicalSnippetService";

    private readonly RemoteServiceInvoker _invoker;

    public RemoteClinicalSnippetService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<List<ClinicalSnippetDto>>> GetSnippetsAsync(Guid? userId, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<List<ClinicalSnippetDto>>(Service, "GetSnippetsAsync", new Dictionary<string, object?> { [nameof(userId)] = userId }, cancellationToken);
    }

    public Task<OperationResult<ClinicalSnippetDto>> SaveSnippetAsync(ClinicalSnippetDto dto, Guid? userId, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<ClinicalSnippetDto>(Service, "SaveSnippetAsync", new Dictionary<string, object?> { [nameof(dto)] = dto, [nameof(userId)] = userId }, cancellationToken);
    }

    public Task<OperationResult> DeleteSnippetAsync(Guid id, Guid? userId, CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync(Service, "DeleteSnippetAsync", new Dictionary<string, object?> { [nameof(id)] = id, [nameof(userId)] = userId }, cancellationToken);
    }

    public Task<OperationResult<int>> AddDentalStartersAsync(CancellationToken cancellationToken)
    {
        return _invoker.InvokeAsync<int>(Service, "AddDentalStartersAsync", RemoteServiceInvoker.NoArguments, cancellationToken);
    }
}
