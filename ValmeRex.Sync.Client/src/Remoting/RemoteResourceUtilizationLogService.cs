using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteResourceUtilizationLogService : IResourceUtilizationLogService
{
    private const string Service = "ResourceUtilizationLogService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteResourceUtilizationLogService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<ResourceUtilizationLogDto>>> GetUtilizationLogsAsync(DateTime? fromDate, DateTime? toDate, CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<ResourceUtilizationLogDto>>(Service, "GetUtilizationLogsAsync", new Dictionary<string, object?> { ["fromDate"] = fromDate, ["toDate"] = toDate }, ct);
    }
    public Task<OperationResult<ResourceUtilizationLogDto>> LogUtilizationAsync(ResourceUtilizationLogDto dto, CancellationToken ct)
    {
        return _invoker.InvokeAsync<ResourceUtilizationLogDto>(Service, "LogUtilizationAsync", new Dictionary<string, object?> { ["dto"] = dto }, ct);
    }
    public Task<OperationResult> DeleteLogAsync(Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeleteLogAsync", new Dictionary<string, object?> { ["id"] = id }, ct);
    }
}
