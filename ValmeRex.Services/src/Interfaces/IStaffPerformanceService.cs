/*
 * Declares Administration-level staff performance reads over a from/to range, for all staff or for
 * one employee. Both return StaffPerformanceDto.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;


namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Administration)]
public interface IStaffPerformanceService
{
    Task<OperationResult<IEnumerable<StaffPerformanceDto>>> GetAllPerformanceAsync(DateTime from, DateTime to, CancellationToken ct = default);
    Task<OperationResult<StaffPerformanceDto>> GetByEmployeeAsync(Guid employeeId, DateTime from, DateTime to, CancellationToken ct = default);
}
