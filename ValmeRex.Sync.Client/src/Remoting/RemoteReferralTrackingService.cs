using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Data.Models;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteReferralTrackingService : IReferralTrackingService
{
    private const string Service = "ReferralTrackingService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteReferralTrackingService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }

    public Task<OperationResult<IEnumerable<ReferralRecordDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<ReferralRecordDto>>(Service, "GetByPatientAsync", new Dictionary<string, object?> { ["patientId"] = patientId }, ct);
    }
    public Task<OperationResult<IEnumerable<ReferralRecordDto>>> GetAllAsync(CancellationToken ct)
    {
        return _invoker.InvokeAsync<IEnumerable<ReferralRecordDto>>(Service, "GetAllAsync", RemoteServiceInvoker.NoArguments, ct);
    }
    public Task<OperationResult<ReferralRecordDto?>> GetByIdAsync(Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync<ReferralRecordDto?>(Service, "GetByIdAsync", new Dictionary<string, object?> { ["id"] = id }, ct);
    }
    public Task<OperationResult<ReferralRecordDto>> CreateOrUpdateAsync(ReferralRecordCreateUpdateDto dto, CancellationToken ct)
    {
        return _invoker.InvokeAsync<ReferralRecordDto>(Service, "CreateOrUpdateAsync", new Dictionary<string, object?> { ["dto"] = dto }, ct);
    }
    public Task<OperationResult> UpdateStatusAsync(Guid id, ReferralStatus status, CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "UpdateStatusAsync", new Dictionary<string, object?> { ["id"] = id, ["status"] = status }, ct);
    }
    public Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct)
    {
        return _invoker.InvokeAsync(Service, "DeleteAsync", new Dictionary<string, object?> { ["id"] = id }, ct);
    }
}
