/*
 * Reads, creates, edits and soft-deletes staff shift schedules through the shared ServerDbContext.
 * Employee and Resource are loaded for display names. Reads exclude IsDeleted rows. After
 * CreateOrUpdateAsync saves a row, it re-reads it through GetByIdAsync, so its result depends on
 * that method's filter. MapSchedule turns rows into dtos for both read paths. Errors, including
 * cancellation, are returned as failed OperationResults carrying the exception message, except for
 * the empty-employee check, which fails before any database work.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class StaffScheduleService : IStaffScheduleService
{
    private readonly ServerDbContext _context;

    public StaffScheduleService(ServerDbContext context)
    {
        _context = context;
    }

    public async Task<OperationResult<IEnumerable<StaffScheduleDto>>> GetSchedulesAsync(DateTime from, DateTime to, Guid? employeeId = null, CancellationToken ct = default)
    {
        try
        {
            // Both bounds are inclusive and compared against the full DateTime. If to is midnight
            // of a day, a ShiftDate later on that same day falls outside the range.
            var query = _context.Set<StaffSchedule>()
                .Include(s => s.Employee)
                .Include(s => s.Resource)
                .Where(s => !s.IsDeleted && s.ShiftDate >= from && s.ShiftDate <= to);

            // The employee filter is optional; when employeeId is null, schedules for all
            // employees in the range are returned.
            if (employeeId.HasValue)
                query = query.Where(s => s.EmployeeId == employeeId.Value);

            // Results are sorted by day, and shifts on the same day are sorted by StartTime.
            var schedules = await query
                .OrderBy(s => s.ShiftDate)
                .ThenBy(s => s.StartTime)
                .Select(s => MapSchedule(s))
                .ToListAsync(ct);

            return OperationResult<IEnumerable<StaffScheduleDto>>.Success(schedules);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<StaffScheduleDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<StaffScheduleDto>> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var schedule = await _context.Set<StaffSchedule>()
                .Include(x => x.Employee)
                .Include(x => x.Resource)
                .FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted, ct);

            if (schedule == null)
            {
                var notFound = new OperationResult<StaffScheduleDto>();
                notFound.AddNotFoundError("Schedule");
                return notFound;
            }
            return OperationResult<StaffScheduleDto>.Success(MapSchedule(schedule));
        }
        catch (Exception ex) { return OperationResult<StaffScheduleDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<StaffScheduleDto>> CreateOrUpdateAsync(StaffScheduleCreateUpdateDto dto, CancellationToken ct = default)
    {
        // Guid.Empty means no employee was chosen; this returns a failure without touching the
        // database.
        if (dto.EmployeeId == Guid.Empty)
            return OperationResult<StaffScheduleDto>.Failure("Choose an employee");

        try
        {
            StaffSchedule entity;
            if (dto.Id.HasValue)
            {
                // An unknown Id throws, and the catch turns that into Failure("Schedule not
                // found"). FindAsync does not check IsDeleted, so a soft-deleted schedule can
                // still be edited.
                entity = await _context.Set<StaffSchedule>().FindAsync(new object[] { dto.Id.Value }, ct)
                    ?? throw new InvalidOperationException("Schedule not found");
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else
            {
                // Status is set only when a schedule is created; edits keep the existing Status
                // because the dto does not carry one.
                entity = new StaffSchedule { Status = StaffScheduleStatus.Scheduled };
                _context.Set<StaffSchedule>().Add(entity);
            }

            entity.EmployeeId = dto.EmployeeId;
            entity.ShiftDate = dto.ShiftDate;
            entity.StartTime = dto.StartTime;
            entity.EndTime = dto.EndTime;
            entity.ShiftType = dto.ShiftType;
            entity.ResourceId = dto.ResourceId;
            entity.Notes = dto.Notes;
            entity.BreakMinutes = dto.BreakMinutes;

            await _context.SaveChangesAsync(ct);

            // The re-read loads the Employee and Resource names. If the row being edited was
            // soft-deleted, the save still succeeds, but this returns not-found because
            // GetByIdAsync filters IsDeleted.
            return await GetByIdAsync(entity.Id, ct);
        }
        catch (Exception ex) { return OperationResult<StaffScheduleDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // There is no IsDeleted check, so repeated deletes succeed and each one updates
            // ModifiedAt.
            var entity = await _context.Set<StaffSchedule>().FindAsync(new object[] { id }, ct);
            if (entity == null)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("Schedule");
                return notFound;
            }

            entity.IsDeleted = true;
            entity.ModifiedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// A missing Employee gives an empty EmployeeName, while a missing Resource leaves ResourceName
    /// null.
    /// </summary>
    private static StaffScheduleDto MapSchedule(StaffSchedule s) => new()
    {
        Id = s.Id,
        EmployeeId = s.EmployeeId,
        EmployeeName = s.Employee?.Name ?? "",
        ShiftDate = s.ShiftDate,
        StartTime = s.StartTime,
        EndTime = s.EndTime,
        ShiftType = s.ShiftType,
        Status = s.Status,
        ResourceId = s.ResourceId,
        ResourceName = s.Resource?.Name,
        Notes = s.Notes,
        BreakMinutes = s.BreakMinutes
    };
}
