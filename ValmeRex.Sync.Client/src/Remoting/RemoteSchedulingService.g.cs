#nullable enable annotations
#pragma warning disable CS1591, CS8073, CS8618, CS8632

#region Generated from ValmeRex.Services.Interfaces.ISchedulingService
namespace ValmeRex.Sync.Client.Remoting;

using ValmeRex.Services;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

/// <summary>
/// Generated client-side remote proxy for <see cref="ISchedulingService" />.
/// Operations are forwarded to the server through <see cref="RemoteServiceInvoker" />.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("ValmeRex.Sync.Client.Generators", "1.0.0")]
internal sealed class RemoteSchedulingService : ISchedulingService
{
    private const string Service = "SchedulingService";
    private readonly RemoteServiceInvoker _invoker;

    public RemoteSchedulingService(RemoteServiceInvoker invoker) => _invoker = invoker;

    public Task<OperationResult<IEnumerable<RoomDto>>> GetAllRoomsAsync(CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<IEnumerable<RoomDto>>(Service, "GetAllRoomsAsync", RemoteServiceInvoker.NoArguments, cancellationToken);

    public Task<OperationResult<RoomDto>> GetRoomByIdAsync(Guid id, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<RoomDto>(Service, "GetRoomByIdAsync", new Dictionary<string, object?> { ["id"] = id }, cancellationToken);

    public Task<OperationResult<RoomDto>> CreateRoomAsync(RoomDto dto, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<RoomDto>(Service, "CreateRoomAsync", new Dictionary<string, object?> { ["dto"] = dto }, cancellationToken);

    public Task<OperationResult<RoomDto>> UpdateRoomAsync(RoomDto dto, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<RoomDto>(Service, "UpdateRoomAsync", new Dictionary<string, object?> { ["dto"] = dto }, cancellationToken);

    public Task<OperationResult> DeleteRoomAsync(Guid id, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync(Service, "DeleteRoomAsync", new Dictionary<string, object?> { ["id"] = id }, cancellationToken);

    public Task<OperationResult<IEnumerable<ScheduleSlotTemplateDto>>> GetSlotTemplatesAsync(Guid? employeeId, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<IEnumerable<ScheduleSlotTemplateDto>>(Service, "GetSlotTemplatesAsync", new Dictionary<string, object?> { ["employeeId"] = employeeId }, cancellationToken);

    public Task<OperationResult<ScheduleSlotTemplateDto>> CreateSlotTemplateAsync(ScheduleSlotTemplateDto dto, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<ScheduleSlotTemplateDto>(Service, "CreateSlotTemplateAsync", new Dictionary<string, object?> { ["dto"] = dto }, cancellationToken);

    public Task<OperationResult<ScheduleSlotTemplateDto>> UpdateSlotTemplateAsync(ScheduleSlotTemplateDto dto, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<ScheduleSlotTemplateDto>(Service, "UpdateSlotTemplateAsync", new Dictionary<string, object?> { ["dto"] = dto }, cancellationToken);

    public Task<OperationResult> DeleteSlotTemplateAsync(Guid id, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync(Service, "DeleteSlotTemplateAsync", new Dictionary<string, object?> { ["id"] = id }, cancellationToken);

    public Task<OperationResult<IEnumerable<AvailableSlotDto>>> GetAvailableSlotsAsync(DateTime date, Guid? employeeId, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<IEnumerable<AvailableSlotDto>>(Service, "GetAvailableSlotsAsync", new Dictionary<string, object?> { ["date"] = date, ["employeeId"] = employeeId }, cancellationToken);

    public Task<OperationResult<IEnumerable<ScheduleBlockoutDto>>> GetBlockoutsAsync(DateTime startDate, DateTime endDate, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<IEnumerable<ScheduleBlockoutDto>>(Service, "GetBlockoutsAsync", new Dictionary<string, object?> { ["startDate"] = startDate, ["endDate"] = endDate }, cancellationToken);

    public Task<OperationResult<ScheduleBlockoutDto>> CreateBlockoutAsync(ScheduleBlockoutDto dto, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<ScheduleBlockoutDto>(Service, "CreateBlockoutAsync", new Dictionary<string, object?> { ["dto"] = dto }, cancellationToken);

    public Task<OperationResult> DeleteBlockoutAsync(Guid id, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync(Service, "DeleteBlockoutAsync", new Dictionary<string, object?> { ["id"] = id }, cancellationToken);

    public Task<OperationResult<IEnumerable<StaffShiftDto>>> GetShiftsAsync(DateTime startDate, DateTime endDate, Guid? employeeId, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<IEnumerable<StaffShiftDto>>(Service, "GetShiftsAsync", new Dictionary<string, object?> { ["startDate"] = startDate, ["endDate"] = endDate, ["employeeId"] = employeeId }, cancellationToken);

    public Task<OperationResult<StaffShiftDto>> CreateShiftAsync(StaffShiftCreateDto dto, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<StaffShiftDto>(Service, "CreateShiftAsync", new Dictionary<string, object?> { ["dto"] = dto }, cancellationToken);

    public Task<OperationResult<StaffShiftDto>> UpdateShiftAsync(Guid id, StaffShiftCreateDto dto, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync<StaffShiftDto>(Service, "UpdateShiftAsync", new Dictionary<string, object?> { ["id"] = id, ["dto"] = dto }, cancellationToken);

    public Task<OperationResult> DeleteShiftAsync(Guid id, CancellationToken cancellationToken) =>
        _invoker.InvokeAsync(Service, "DeleteShiftAsync", new Dictionary<string, object?> { ["id"] = id }, cancellationToken);
}
#endregion
