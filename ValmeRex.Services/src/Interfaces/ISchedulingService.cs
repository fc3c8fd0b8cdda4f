/*
 * Declares the front-desk scheduling contract. It covers create, read, update and delete for rooms
 * and for slot templates, a calculated list of available slots for one date with an optional
 * employee, staff shifts over a date range, and blockouts. Calls that return data wrap it in the
 * generic OperationResult, and deletes return the non-generic form. The FrontDesk RemoteService
 * attribute sits on the interface, and no member has its own RemoteAccess attribute.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;


namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.FrontDesk)]
public interface ISchedulingService
{
    // Rooms
    Task<OperationResult<IEnumerable<RoomDto>>> GetAllRoomsAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<RoomDto>> GetRoomByIdAsync(Guid id, CancellationToken cancellationToken = default);
    /// <summary>
    /// Create and update take the same RoomDto that reads return. Update gets no separate id, so
    /// the room to change has to be identified inside the DTO.
    /// </summary>
    Task<OperationResult<RoomDto>> CreateRoomAsync(RoomDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<RoomDto>> UpdateRoomAsync(RoomDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Deletes take only the id and return a plain OperationResult with no payload.
    /// </summary>
    Task<OperationResult> DeleteRoomAsync(Guid id, CancellationToken cancellationToken = default);

    // Templates
    Task<OperationResult<IEnumerable<ScheduleSlotTemplateDto>>> GetSlotTemplatesAsync(
        Guid? employeeId = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// Templates are created and updated with the same DTO type that GetSlotTemplatesAsync returns.
    /// That listing filters by employee only when an id is given, since it defaults to null.
    /// </summary>
    Task<OperationResult<ScheduleSlotTemplateDto>> CreateSlotTemplateAsync(ScheduleSlotTemplateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<ScheduleSlotTemplateDto>> UpdateSlotTemplateAsync(ScheduleSlotTemplateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteSlotTemplateAsync(Guid id, CancellationToken cancellationToken = default);

    // Calculated base slots
    Task<OperationResult<IEnumerable<AvailableSlotDto>>> GetAvailableSlotsAsync(
        DateTime date, Guid? employeeId = null, CancellationToken cancellationToken = default);

    // Staff Shifts
    Task<OperationResult<IEnumerable<StaffShiftDto>>> GetShiftsAsync(DateTime startDate, DateTime endDate, Guid? employeeId = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// Shifts are written through StaffShiftCreateDto but read back as StaffShiftDto.
    /// </summary>
    Task<OperationResult<StaffShiftDto>> CreateShiftAsync(StaffShiftCreateDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike room and template updates, the shift to change is passed as an explicit id next to
    /// the create DTO.
    /// </summary>
    Task<OperationResult<StaffShiftDto>> UpdateShiftAsync(Guid id, StaffShiftCreateDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteShiftAsync(Guid id, CancellationToken cancellationToken = default);

    // Blockouts
    Task<OperationResult<IEnumerable<ScheduleBlockoutDto>>> GetBlockoutsAsync(DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default);
    /// <summary>
    /// Blockouts can only be created, listed by date range and deleted; the contract has no update
    /// call for them.
    /// </summary>
    Task<OperationResult<ScheduleBlockoutDto>> CreateBlockoutAsync(ScheduleBlockoutDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteBlockoutAsync(Guid id, CancellationToken cancellationToken = default);
}
