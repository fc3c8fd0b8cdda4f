/*
 * Manages staff leave records through a generic repository: it lists all leaves or one employee's
 * leaves, files a request, approves, rejects and deletes. Each entity is turned into a
 * StaffLeaveDto by MapLeaveToDto, which reads the Employee and ApprovedByEmployee navigations for
 * the two name fields. A request always enters as Pending, and approve and reject then rewrite
 * that status. Every public method converts any thrown exception, including cancellation, into a
 * failed OperationResult with the exception's message.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class StaffLeaveService : IStaffLeaveService
{
    private readonly IRepository<StaffLeave> _repository;

    public StaffLeaveService(IRepository<StaffLeave> repository)
    {
        _repository = repository;
    }

    public async Task<OperationResult<IEnumerable<StaffLeaveDto>>> GetLeavesAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Both navigations are included so MapLeaveToDto can fill EmployeeName and
            // ApprovedByName. Only the 500 leaves with the latest StartDate come back. Older ones
            // are left out without notice, and there is no paging.
            var leaves = await _repository.Query()
                .Include(l => l.Employee)
                .Include(l => l.ApprovedByEmployee)
                .OrderByDescending(l => l.StartDate)
                .Take(500)
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<StaffLeaveDto>>.Success(leaves.Select(MapLeaveToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<StaffLeaveDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<StaffLeaveDto>>> GetEmployeeLeavesAsync(Guid employeeId, CancellationToken cancellationToken = default)
    {
        try
        {
            // This has the same shape as GetLeavesAsync but is filtered to one employee and has no
            // 500 cap. An unknown id yields an empty success.
            var leaves = await _repository.Query()
                .Include(l => l.Employee)
                .Include(l => l.ApprovedByEmployee)
                .Where(l => l.EmployeeId == employeeId)
                .OrderByDescending(l => l.StartDate)
                .ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<StaffLeaveDto>>.Success(leaves.Select(MapLeaveToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<StaffLeaveDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<StaffLeaveDto>> RequestLeaveAsync(StaffLeaveDto dto, CancellationToken cancellationToken = default)
    {
        // The empty id is rejected before the try block with a fixed message, so no repository
        // call is made.
        if (dto.EmployeeId == Guid.Empty)
            return OperationResult<StaffLeaveDto>.Failure("Choose an employee");

        try
        {
            // LeaveType falls back to Annual when the string is null or not an enum name, and the
            // parse is case-sensitive. TotalDays is copied from the DTO as given rather than
            // derived from StartDate and EndDate. dto.Status is ignored, and every new leave
            // starts as Pending.
            var entity = new StaffLeave
            {
                EmployeeId = dto.EmployeeId,
                LeaveType = Enum.TryParse<LeaveType>(dto.LeaveType, out var lt) ? lt : LeaveType.Annual,
                StartDate = dto.StartDate,
                EndDate = dto.EndDate,
                TotalDays = dto.TotalDays,
                Reason = dto.Reason,
                Status = LeaveStatus.Pending
            };

            // EmployeeName and ApprovedByName in the result stay null unless the instance returned
            // has those navigations loaded.
            var created = await _repository.AddAsync(entity, cancellationToken);
            return OperationResult<StaffLeaveDto>.Success(MapLeaveToDto(created));
        }
        catch (Exception ex)
        {
            return OperationResult<StaffLeaveDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<StaffLeaveDto>> ApproveLeaveAsync(Guid id, Guid approvedByEmployeeId, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _repository.GetByIdAsync(id, cancellationToken);
            if (entity == null)
            {
                var notFound = new OperationResult<StaffLeaveDto>();
                notFound.AddNotFoundError("StaffLeave");
                return notFound;
            }

            // Only the status, approver, approval time and ModifiedAt change. A RejectionReason
            // stored earlier is kept.
            entity.Status = LeaveStatus.Approved;
            entity.ApprovedByEmployeeId = approvedByEmployeeId;
            entity.ApprovedDate = DateTime.UtcNow;
            entity.ModifiedAt = DateTime.UtcNow;

            await _repository.UpdateAsync(entity, cancellationToken);
            return OperationResult<StaffLeaveDto>.Success(MapLeaveToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<StaffLeaveDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<StaffLeaveDto>> RejectLeaveAsync(Guid id, Guid rejectedByEmployeeId, string reason, CancellationToken cancellationToken = default)
    {
        try
        {
            var entity = await _repository.GetByIdAsync(id, cancellationToken);
            if (entity == null)
            {
                var notFound = new OperationResult<StaffLeaveDto>();
                notFound.AddNotFoundError("StaffLeave");
                return notFound;
            }

            entity.Status = LeaveStatus.Rejected;
            // The rejecter is stored in the same ApprovedByEmployeeId field, so the DTO's
            // ApprovedByName names whoever rejected the leave. ApprovedDate is not set, so it
            // keeps any earlier value.
            entity.ApprovedByEmployeeId = rejectedByEmployeeId;
            entity.RejectionReason = reason;
            entity.ModifiedAt = DateTime.UtcNow;

            await _repository.UpdateAsync(entity, cancellationToken);
            return OperationResult<StaffLeaveDto>.Success(MapLeaveToDto(entity));
        }
        catch (Exception ex)
        {
            return OperationResult<StaffLeaveDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteLeaveAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // Success means only that DeleteAsync did not throw.
            await _repository.DeleteAsync(id, cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Enums go out as their names, matching the strings RequestLeaveAsync parses. ApprovedByName
    /// is null when there is no approver or the navigation was not loaded.
    /// </summary>
    private static StaffLeaveDto MapLeaveToDto(StaffLeave l) => new()
    {
        Id = l.Id,
        EmployeeId = l.EmployeeId,
        EmployeeName = l.Employee?.Name,
        LeaveType = l.LeaveType.ToString(),
        StartDate = l.StartDate,
        EndDate = l.EndDate,
        TotalDays = l.TotalDays,
        Reason = l.Reason,
        Status = l.Status.ToString(),
        ApprovedByName = l.ApprovedByEmployee?.Name,
        ApprovedDate = l.ApprovedDate,
        RejectionReason = l.RejectionReason,
        Notes = l.Notes
    };
}
