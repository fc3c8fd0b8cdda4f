/*
 * Clinic branch administration, tagged for remote access at the Administration level. It reads all
 * branches, only active ones, or a single branch, and supports create, update and delete.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

[RemoteService(RemoteAccess.Administration)]
public interface ValmeRexBranchService
{
    Task<OperationResult<IEnumerable<ClinicBranchDto>>> GetBranchesAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// This member carries its own RemoteAccess attribute set to AnyClinicUser, unlike the
    /// Administration level on the interface. It also returns a List rather than an IEnumerable.
    /// </summary>
    [RemoteAccess(RemoteAccess.AnyClinicUser)]
    Task<OperationResult<List<ClinicBranchDto>>> GetActiveBranchesAsync(CancellationToken cancellationToken = default);
    Task<OperationResult<ClinicBranchDto>> GetBranchByIdAsync(Guid id, CancellationToken cancellationToken = default);
    Task<OperationResult<ClinicBranchDto>> CreateBranchAsync(ClinicBranchDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult<ClinicBranchDto>> UpdateBranchAsync(Guid id, ClinicBranchDto dto, CancellationToken cancellationToken = default);
    Task<OperationResult> DeleteBranchAsync(Guid id, CancellationToken cancellationToken = default);
}
