#nullable enable annotations
#pragma warning disable CS1591, CS8073, CS8618, CS8632

#region Generated from ValmeRex.Services.Interfaces.ISdohScreeningService
namespace ValmeRex.Sync.Client.Remoting;

using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

/// <summary>
/// Generated client-side remote proxy for <see cref="ISdohScreeningService" />.
/// Operations are forwarded to the server through <see cref="RemoteServiceInvoker" />.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteSdohScreeningService : ISdohScreeningService
{
    private const string Service = "SdohScreeningService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteSdohScreeningService(RemoteServiceInvoker invoker) => _invoker = invoker;

    public Task<OperationResult<IEnumerable<SdohScreeningDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct) =>
        _invoker.InvokeAsync<IEnumerable<SdohScreeningDto>>(Service, "GetByPatientAsync", new Dictionary<string, object?> { ["patientId"] = patientId }, ct);

    public Task<OperationResult<SdohScreeningDto>> GetByIdAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync<SdohScreeningDto>(Service, "GetByIdAsync", new Dictionary<string, object?> { ["id"] = id }, ct);

    public Task<OperationResult<SdohScreeningDto>> CreateOrUpdateAsync(SdohScreeningCreateUpdateDto dto, CancellationToken ct) =>
        _invoker.InvokeAsync<SdohScreeningDto>(Service, "CreateOrUpdateAsync", new Dictionary<string, object?> { ["dto"] = dto }, ct);

    public Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync(Service, "DeleteAsync", new Dictionary<string, object?> { ["id"] = id }, ct);
}
#endregion
