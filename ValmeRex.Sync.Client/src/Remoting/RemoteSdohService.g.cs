#nullable enable annotations
#pragma warning disable CS1591, CS8073, CS8618, CS8632

#region Generated from ValmeRex.Services.Interfaces.ISdohService
namespace ValmeRex.Sync.Client.Remoting;

using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

/// <summary>
/// Generated client-side remote proxy for <see cref="ISdohService" />.
/// Operations are forwarded to the server through <see cref="RemoteServiceInvoker" />.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteSdohService : ISdohService
{
    private const string Service = "SdohService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteSdohService(RemoteServiceInvoker invoker) => _invoker = invoker;

    public Task<OperationResult<IEnumerable<SocialDeterminantDto>>> GetDeterminantsAsync(CancellationToken ct) =>
        _invoker.InvokeAsync<IEnumerable<SocialDeterminantDto>>(Service, "GetDeterminantsAsync", RemoteServiceInvoker.NoArguments, ct);

    public Task<OperationResult<SocialDeterminantDto>> CreateDeterminantAsync(SocialDeterminantDto dto, CancellationToken ct) =>
        _invoker.InvokeAsync<SocialDeterminantDto>(Service, "CreateDeterminantAsync", new Dictionary<string, object?> { ["dto"] = dto }, ct);

    public Task<OperationResult> DeleteDeterminantAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync(Service, "DeleteDeterminantAsync", new Dictionary<string, object?> { ["id"] = id }, ct);

    public Task<OperationResult<IEnumerable<SdohScreeningDto>>> GetPatientScreeningsAsync(Guid patientId, CancellationToken ct) =>
        _invoker.InvokeAsync<IEnumerable<SdohScreeningDto>>(Service, "GetPatientScreeningsAsync", new Dictionary<string, object?> { ["patientId"] = patientId }, ct);

    public Task<OperationResult<SdohScreeningDto>> CreateScreeningAsync(SdohScreeningDto dto, CancellationToken ct) =>
        _invoker.InvokeAsync<SdohScreeningDto>(Service, "CreateScreeningAsync", new Dictionary<string, object?> { ["dto"] = dto }, ct);

    public Task<OperationResult> DeleteScreeningAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync(Service, "DeleteScreeningAsync", new Dictionary<string, object?> { ["id"] = id }, ct);

    public Task<OperationResult<IEnumerable<SdohReferralDto>>> GetPatientReferralsAsync(Guid patientId, CancellationToken ct) =>
        _invoker.InvokeAsync<IEnumerable<SdohReferralDto>>(Service, "GetPatientReferralsAsync", new Dictionary<string, object?> { ["patientId"] = patientId }, ct);

    public Task<OperationResult<SdohReferralDto>> CreateReferralAsync(SdohReferralDto dto, CancellationToken ct) =>
        _invoker.InvokeAsync<SdohReferralDto>(Service, "CreateReferralAsync", new Dictionary<string, object?> { ["dto"] = dto }, ct);

    public Task<OperationResult<SdohReferralDto>> UpdateReferralAsync(Guid id, SdohReferralDto dto, CancellationToken ct) =>
        _invoker.InvokeAsync<SdohReferralDto>(Service, "UpdateReferralAsync", new Dictionary<string, object?> { ["id"] = id, ["dto"] = dto }, ct);
}
#endregion
