/*
 * Declares FrontDesk access to staff schedules: list them by date range, fetch by id, save through
 * one create-or-update DTO, and delete.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;


namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.FrontDesk)]
public interface IStaffScheduleService
{
    /// <summary>
    /// The employee filter is optional and defaults to null.
    /// </summary>
    Task<OperationResult<IEnumerable<StaffScheduleDto>>> GetSchedulesAsync(DateTime from, DateTime to, Guid? employeeId = null, CancellationToken ct = default);
    Task<OperationResult<StaffScheduleDto>> GetByIdAsync(Guid id, CancellationToken ct = default);
    Task<OperationResult<StaffScheduleDto>> CreateOrUpdateAsync(StaffScheduleCreateUpdateDto dto, CancellationToken ct = default);
    Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default);
}
