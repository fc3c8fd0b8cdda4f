/*
 * Declares Administration-level management of staff credentials: list one employee's credentials,
 * list credentials by an expiry threshold, and create, update by explicit id, or delete.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;


namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Administration)]
public interface IStaffCredentialService
{
    Task<OperationResult<IEnumerable<StaffCredentialDto>>> GetEmployeeCredentialsAsync(Guid employeeId, CancellationToken cancellationToken = default);
    /// <summary>
    /// daysThreshold is a plain day count. The contract does not fix the bounds of the window it
    /// selects.
    /// </summary>
    Task<OperationResult<IEnumerable<StaffCredentialDto>>> GetExpiringCredentialsAsync(int daysThreshold, CancellationToken cancellationToken = default);
    Task<OperationResult<StaffCredentialDto>> CreateCredentialAsync(StaffCredentialDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<StaffCredentialDto>> UpdateCredentialAsync(Guid id, StaffCredentialDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteCredentialAsync(Guid id, CancellationToken cancellationToken = default);
}
