#nullable disable

using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading.Tasks;
using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Sync.Client.Remoting;

[GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteConsentDirectiveService : IConsentDirectiveService
{
    private const string Service = "ConsentDirectiveService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteConsentDirectiveService(RemoteServiceInvoker invoker)
    {
        _invoker = invoker;
    }
    public Task<OperationResult<IEnumerable<ConsentDirectiveDto>>> GetPatientConsentsAsync(Guid patientId, System.Threading.CancellationToken ct) =>
        _invoker.InvokeAsync<IEnumerable<ConsentDirectiveDto>>(Service, "GetPatientConsentsAsync", new Dictionary<string, object?> { ["patientId"] = patientId }, ct);
    public Task<OperationResult<ConsentDirectiveDto>> GetConsentByIdAsync(Guid id, System.Threading.CancellationToken ct) =>
        _invoker.InvokeAsync<ConsentDirectiveDto>(Service, "GetConsentByIdAsync", new Dictionary<string, object?> { ["id"] = id }, ct);
    public Task<OperationResult<ConsentDirectiveDto>> CreateConsentAsync(ConsentDirectiveDto dto, System.Threading.CancellationToken ct) =>
        _invoker.InvokeAsync<ConsentDirectiveDto>(Service, "CreateConsentAsync", new Dictionary<string, object?> { ["dto"] = dto }, ct);
    public Task<OperationResult<ConsentDirectiveDto>> UpdateConsentAsync(Guid id, ConsentDirectiveDto dto, System.Threading.CancellationToken ct) =>
        _invoker.InvokeAsync<ConsentDirectiveDto>(Service, "UpdateConsentAsync", new Dictionary<string, object?> { ["id"] = id, ["dto"] = dto }, ct);
    public Task<OperationResult> RevokeConsentAsync(Guid id, System.Threading.CancellationToken ct) =>
        _invoker.InvokeAsync(Service, "RevokeConsentAsync", new Dictionary<string, object?> { ["id"] = id }, ct);
}
