/*
 * Declares report-level reads of staff performance over a from/to range, either for all staff or
 * for one employee. Both return the same StaffPerformanceDto shape that IStaffPerformanceService
 * uses under Administration access.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;


namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Reports)]
public interface IStaffAnalyticsService
{
    Task<OperationResult<IEnumerable<StaffPerformanceDto>>> GetStaffPerformanceAsync(DateTime from, DateTime to, CancellationToken cancellationToken = default);
    Task<OperationResult<StaffPerformanceDto>> GetEmployeePerformanceAsync(Guid employeeId, DateTime from, DateTime to, CancellationToken cancellationToken = default);
}
