/*
 * Declares Administration-level staff leave handling: list all leaves or one employee's, submit a
 * request, approve or reject it by id, and delete.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;


namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Administration)]
public interface IStaffLeaveService
{
    Task<OperationResult<IEnumerable<StaffLeaveDto>>> GetLeavesAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<IEnumerable<StaffLeaveDto>>> GetEmployeeLeavesAsync(Guid employeeId, CancellationToken cancellationToken = default);
    Task<OperationResult<StaffLeaveDto>> RequestLeaveAsync(StaffLeaveDto dto, CancellationToken cancellationToken = default);
    /// <summary>
    /// Approve and reject both record the deciding employee's id.
    /// </summary>
    Task<OperationResult<StaffLeaveDto>> ApproveLeaveAsync(Guid id, Guid approvedByEmployeeId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Only rejection takes a reason, which is optional and defaults to null.
    /// </summary>
    Task<OperationResult<StaffLeaveDto>> RejectLeaveAsync(Guid id, Guid rejectedByEmployeeId, string? reason = null, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteLeaveAsync(Guid id, CancellationToken cancellationToken = default);
}
