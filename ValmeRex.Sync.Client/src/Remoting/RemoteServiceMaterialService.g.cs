#nullable enable annotations
#pragma warning disable CS1591, CS8073, CS8618, CS8632

#region Generated from ValmeRex.Services.Interfaces.IServiceMaterialService
namespace ValmeRex.Sync.Client.Remoting;

using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

/// <summary>
/// Generated client-side remote proxy for <see cref="IServiceMaterialService" />.
/// Operations are forwarded to the server through <see cref="RemoteServiceInvoker" />.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteServiceMaterialService : IServiceMaterialService
{
    private const string Service = "ServiceMaterialService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteServiceMaterialService(RemoteServiceInvoker invoker) => _invoker = invoker;

    public Task<OperationResult<List<ServiceMaterialDto>>> GetMaterialsAsync(Guid medicalServiceId, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<List<ServiceMaterialDto>>(Service, "GetMaterialsAsync", new Dictionary<string, object?> { ["medicalServiceId"] = medicalServiceId }, cancellationToken);

    public Task<OperationResult<List<ServiceMaterialDto>>> SaveMaterialsAsync(Guid medicalServiceId, List<ServiceMaterialDto> materials, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<List<ServiceMaterialDto>>(Service, "SaveMaterialsAsync", new Dictionary<string, object?> { ["medicalServiceId"] = medicalServiceId, ["materials"] = materials }, cancellationToken);
}
#endregion
