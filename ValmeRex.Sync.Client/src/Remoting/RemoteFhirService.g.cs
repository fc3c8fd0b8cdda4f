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
internal sealed class RemoteFhirService : IFhirService
{
    private const string Service = "FhirService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteFhirService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<FhirExportLogDto>> ExportPatientAsync(Guid patientId, CancellationToken ct) =>
        _invoker.InvokeAsync<FhirExportLogDto>(Service, nameof(IFhirService.ExportPatientAsync), new Dictionary<string, object?> { ["patientId"] = patientId }, ct);
    public Task<OperationResult<IEnumerable<FhirExportLogDto>>> GetExportLogsAsync(CancellationToken ct) =>
        _invoker.InvokeAsync<IEnumerable<FhirExportLogDto>>(Service, nameof(IFhirService.GetExportLogsAsync), RemoteServiceInvoker.NoArguments, ct);
    public Task<OperationResult<string>> GetExportJsonAsync(Guid logId, CancellationToken ct) =>
        _invoker.InvokeAsync<string>(Service, nameof(IFhirService.GetExportJsonAsync), new Dictionary<string, object?> { ["logId"] = logId }, ct);
}
