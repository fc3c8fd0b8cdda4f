namespace ValmeRex.Sync.Client.Remoting;

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteIncidentReportingService : IIncidentReportingService
{
    private const string Service = "IncidentReportingService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteIncidentReportingService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<IncidentReportDto>>> GetAllAsync(CancellationToken ct) =>
        _invoker.InvokeAsync<IEnumerable<IncidentReportDto>>(Service, nameof(IIncidentReportingService.GetAllAsync), RemoteServiceInvoker.NoArguments, ct);
    public Task<OperationResult<IncidentReportDto>> GetByIdAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync<IncidentReportDto>(Service, nameof(IIncidentReportingService.GetByIdAsync), new Dictionary<string, object?> { ["id"] = id }, ct);
    public Task<OperationResult<IncidentReportDto>> CreateOrUpdateAsync(IncidentReportCreateUpdateDto dto, CancellationToken ct) =>
        _invoker.InvokeAsync<IncidentReportDto>(Service, nameof(IIncidentReportingService.CreateOrUpdateAsync), new Dictionary<string, object?> { ["dto"] = dto }, ct);
    public Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync(Service, nameof(IIncidentReportingService.DeleteAsync), new Dictionary<string, object?> { ["id"] = id }, ct);
}
