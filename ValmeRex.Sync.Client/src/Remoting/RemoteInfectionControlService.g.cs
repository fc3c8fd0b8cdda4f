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
internal sealed class RemoteInfectionControlService : IInfectionControlService
{
    private const string Service = "InfectionControlService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteInfectionControlService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<InfectionRecordDto>>> GetAllAsync(CancellationToken ct) =>
        _invoker.InvokeAsync<IEnumerable<InfectionRecordDto>>(Service, nameof(IInfectionControlService.GetAllAsync), RemoteServiceInvoker.NoArguments, ct);
    public Task<OperationResult<IEnumerable<InfectionRecordDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct) =>
        _invoker.InvokeAsync<IEnumerable<InfectionRecordDto>>(Service, nameof(IInfectionControlService.GetByPatientAsync), new Dictionary<string, object?> { ["patientId"] = patientId }, ct);
    public Task<OperationResult<InfectionRecordDto>> GetByIdAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync<InfectionRecordDto>(Service, nameof(IInfectionControlService.GetByIdAsync), new Dictionary<string, object?> { ["id"] = id }, ct);
    public Task<OperationResult<InfectionRecordDto>> CreateOrUpdateAsync(InfectionRecordCreateUpdateDto dto, CancellationToken ct) =>
        _invoker.InvokeAsync<InfectionRecordDto>(Service, nameof(IInfectionControlService.CreateOrUpdateAsync), new Dictionary<string, object?> { ["dto"] = dto }, ct);
    public Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync(Service, nameof(IInfectionControlService.DeleteAsync), new Dictionary<string, object?> { ["id"] = id }, ct);
}
