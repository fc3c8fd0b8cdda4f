namespace ValmeRex.Sync.Client.Remoting;

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteExternalResultsImportService : IExternalResultsImportService
{
    private const string Service = "ExternalResultsImportService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteExternalResultsImportService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<ExternalResultImportDto>>> GetAllAsync(CancellationToken ct) =>
        _invoker.InvokeAsync<IEnumerable<ExternalResultImportDto>>(Service, nameof(IExternalResultsImportService.GetAllAsync), RemoteServiceInvoker.NoArguments, ct);
    public Task<OperationResult<ExternalResultImportDto>> GetByIdAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync<ExternalResultImportDto>(Service, nameof(IExternalResultsImportService.GetByIdAsync), new Dictionary<string, object?> { ["id"] = id }, ct);
    public Task<OperationResult<ExternalResultImportDto>> ImportAsync(ExternalResultImportCreateDto dto, CancellationToken ct) =>
        _invoker.InvokeAsync<ExternalResultImportDto>(Service, nameof(IExternalResultsImportService.ImportAsync), new Dictionary<string, object?> { ["dto"] = dto }, ct);
    public Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync(Service, nameof(IExternalResultsImportService.DeleteAsync), new Dictionary<string, object?> { ["id"] = id }, ct);
}
