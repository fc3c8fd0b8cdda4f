#nullable enable annotations
#pragma warning disable CS1591, CS8073, CS8618, CS8632

#region Generated from ValmeRex.Services.Interfaces.IServiceOrderService
namespace ValmeRex.Sync.Client.Remoting;

using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

/// <summary>
/// Generated client-side remote proxy for <see cref="IServiceOrderService" />.
/// Operations are forwarded to the server through <see cref="RemoteServiceInvoker" />.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteServiceOrderService : IServiceOrderService
{
    private const string Service = "ServiceOrderService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteServiceOrderService(RemoteServiceInvoker invoker) => _invoker = invoker;

    public Task<OperationResult<IEnumerable<ServiceOrderDto>>> GetPatientOrdersAsync(Guid patientId, CancellationToken ct) =>
        _invoker.InvokeAsync<IEnumerable<ServiceOrderDto>>(Service, "GetPatientOrdersAsync", new Dictionary<string, object?> { ["patientId"] = patientId }, ct);

    public Task<OperationResult<ServiceOrderDto>> GetOrderByIdAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync<ServiceOrderDto>(Service, "GetOrderByIdAsync", new Dictionary<string, object?> { ["id"] = id }, ct);

    public Task<OperationResult<ServiceOrderDto>> CreateOrderAsync(ServiceOrderDto dto, CancellationToken ct) =>
        _invoker.InvokeAsync<ServiceOrderDto>(Service, "CreateOrderAsync", new Dictionary<string, object?> { ["dto"] = dto }, ct);

    public Task<OperationResult<ServiceOrderDto>> UpdateOrderAsync(Guid id, ServiceOrderDto dto, CancellationToken ct) =>
        _invoker.InvokeAsync<ServiceOrderDto>(Service, "UpdateOrderAsync", new Dictionary<string, object?> { ["id"] = id, ["dto"] = dto }, ct);

    public Task<OperationResult> DeleteOrderAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync(Service, "DeleteOrderAsync", new Dictionary<string, object?> { ["id"] = id }, ct);
}
#endregion
