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
internal sealed class RemoteFhirIntegrationService : IFhirIntegrationService
{
    private const string Service = "FhirIntegrationService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteFhirIntegrationService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<FhirExportLogDto>> ExportResourceAsync(FhirExportRequestDto dto, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<FhirExportLogDto>(Service, nameof(IFhirIntegrationService.ExportResourceAsync), new Dictionary<string, object?> { ["dto"] = dto }, cancellationToken);
    public Task<OperationResult<IEnumerable<FhirExportLogDto>>> GetExportLogsAsync(string resourceType, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<IEnumerable<FhirExportLogDto>>(Service, nameof(IFhirIntegrationService.GetExportLogsAsync), new Dictionary<string, object?> { ["resourceType"] = resourceType }, cancellationToken);
    public Task<OperationResult<FhirExportLogDto>> RetryExportAsync(Guid logId, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<FhirExportLogDto>(Service, nameof(IFhirIntegrationService.RetryExportAsync), new Dictionary<string, object?> { ["logId"] = logId }, cancellationToken);
}
