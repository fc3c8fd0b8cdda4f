#nullable enable annotations
#pragma warning disable CS1591, CS8073, CS8618, CS8632

#region Generated from ValmeRex.Services.Interfaces.IShiftHandoverService
namespace ValmeRex.Sync.Client.Remoting;

using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

/// <summary>
/// Generated client-side remote proxy for <see cref="IShiftHandoverService" />.
/// Operations are forwarded to the server through <see cref="RemoteServiceInvoker" />.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteShiftHandoverService : IShiftHandoverService
{
    private const string Service = "ShiftHandoverService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteShiftHandoverService(RemoteServiceInvoker invoker) => _invoker = invoker;

    public Task<OperationResult<IEnumerable<ShiftHandoverDto>>> GetHandoversAsync(DateTime? fromDate, CancellationToken ct) =>
        _invoker.InvokeAsync<IEnumerable<ShiftHandoverDto>>(Service, "GetHandoversAsync", new Dictionary<string, object?> { ["fromDate"] = fromDate }, ct);

    public Task<OperationResult<ShiftHandoverDto>> GetHandoverByIdAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync<ShiftHandoverDto>(Service, "GetHandoverByIdAsync", new Dictionary<string, object?> { ["id"] = id }, ct);

    public Task<OperationResult<ShiftHandoverDto>> CreateHandoverAsync(ShiftHandoverDto dto, CancellationToken ct) =>
        _invoker.InvokeAsync<ShiftHandoverDto>(Service, "CreateHandoverAsync", new Dictionary<string, object?> { ["dto"] = dto }, ct);

    public Task<OperationResult<ShiftHandoverDto>> CreateOrUpdateHandoverAsync(ShiftHandoverCreateUpdateDto dto, CancellationToken ct) =>
        _invoker.InvokeAsync<ShiftHandoverDto>(Service, "CreateOrUpdateHandoverAsync", new Dictionary<string, object?> { ["dto"] = dto }, ct);

    public Task<OperationResult<ShiftHandoverDto>> AcknowledgeHandoverAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync<ShiftHandoverDto>(Service, "AcknowledgeHandoverAsync", new Dictionary<string, object?> { ["id"] = id }, ct);

    public Task<OperationResult<ShiftHandoverDto>> SubmitHandoverAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync<ShiftHandoverDto>(Service, "SubmitHandoverAsync", new Dictionary<string, object?> { ["id"] = id }, ct);

    public Task<OperationResult> DeleteHandoverAsync(Guid id, CancellationToken ct) =>
        _invoker.InvokeAsync(Service, "DeleteHandoverAsync", new Dictionary<string, object?> { ["id"] = id }, ct);

    public Task<OperationResult<IEnumerable<HandoverItemDto>>> GetItemsAsync(Guid handoverId, CancellationToken ct) =>
        _invoker.InvokeAsync<IEnumerable<HandoverItemDto>>(Service, "GetItemsAsync", new Dictionary<string, object?> { ["handoverId"] = handoverId }, ct);

    public Task<OperationResult<HandoverItemDto>> AddItemAsync(HandoverItemCreateDto dto, CancellationToken ct) =>
        _invoker.InvokeAsync<HandoverItemDto>(Service, "AddItemAsync", new Dictionary<string, object?> { ["dto"] = dto }, ct);
}
#endregion
