/*
 * Manages a patient's health goals and the progress entries recorded against them, using the
 * injected ClinicDbContext. Reads load the patient and progress entries, ordered newest first, and
 * turn each goal into a DTO through MapGoal. Create and update save first, then reload through
 * GetByIdAsync so the result carries the related data. Recording progress adds an entry and copies
 * its value onto the goal's CurrentValue in the same save. Goals are soft-deleted, and every
 * method returns exceptions as failure results carrying the exception message.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class PatientHealthGoalService : IPatientHealthGoalService
{
    private readonly ClinicDbContext _ctx;

    public PatientHealthGoalService(ClinicDbContext context) { _ctx = context; }

    /// <summary>
    /// Goals are ordered by StartDate, latest first, and each goal's progress entries by
    /// RecordedDate, newest first, through the filtered Include.
    /// </summary>
    public async Task<OperationResult<IEnumerable<PatientHealthGoalDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            var data = await _ctx.Set<PatientHealthGoal>()
                .Include(g => g.Patient)
                .Include(g => g.ProgressEntries.OrderByDescending(p => p.RecordedDate))
                .Where(g => g.PatientId == patientId && !g.IsDeleted)
                .OrderByDescending(g => g.StartDate)
                .Select(g => MapGoal(g))
                .ToListAsync(ct);
            return OperationResult<IEnumerable<PatientHealthGoalDto>>.Success(data);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<PatientHealthGoalDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PatientHealthGoalDto>> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var g = await _ctx.Set<PatientHealthGoal>()
                .Include(x => x.Patient)
                .Include(x => x.ProgressEntries.OrderByDescending(p => p.RecordedDate))
                .FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted, ct);
            // A soft-deleted goal is reported as not found, the same as a missing id.
            if (g is null) { var r = new OperationResult<PatientHealthGoalDto>(); r.AddNotFoundError("PatientHealthGoal"); return r; }
            return OperationResult<PatientHealthGoalDto>.Success(MapGoal(g));
        }
        catch (Exception ex) { return OperationResult<PatientHealthGoalDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PatientHealthGoalDto>> CreateOrUpdateAsync(PatientHealthGoalCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            PatientHealthGoal entity;
            // A missing goal throws, and the catch returns the "Not found" message. PatientId,
            // StartDate and Status are set only when creating, so an update leaves them as stored.
            if (dto.Id.HasValue)
            {
                var existing = await _ctx.Set<PatientHealthGoal>().FindAsync([dto.Id.Value], ct);
                entity = existing ?? throw new InvalidOperationException("Not found");
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else
            {
                entity = new PatientHealthGoal { PatientId = dto.PatientId, StartDate = DateTime.UtcNow, Status = HealthGoalStatus.Active };
                _ctx.Set<PatientHealthGoal>().Add(entity);
            }
            entity.GoalName    = dto.GoalName;
            // A null description is stored as an empty string, while Notes keeps a null as given.
            entity.Description = dto.Description ?? string.Empty;
            entity.TargetValue = dto.TargetValue;
            entity.Unit        = dto.Unit;
            entity.TargetDate  = dto.TargetDate;
            entity.Notes       = dto.Notes;
            await _ctx.SaveChangesAsync(ct);
            // Reloading through GetByIdAsync fills PatientName and ProgressEntries. If that lookup
            // fails, its failure result is returned unchanged.
            return await GetByIdAsync(entity.Id, ct);
        }
        catch (Exception ex) { return OperationResult<PatientHealthGoalDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<HealthGoalProgressDto>> RecordProgressAsync(HealthGoalProgressCreateDto dto, CancellationToken ct = default)
    {
        try
        {
            // FindAsync does not check IsDeleted, so progress can still be recorded on a
            // soft-deleted goal.
            var goal = await _ctx.Set<PatientHealthGoal>().FindAsync([dto.PatientHealthGoalId], ct);
            if (goal is null) { var r = new OperationResult<HealthGoalProgressDto>(); r.AddNotFoundError("PatientHealthGoal"); return r; }

            var entity = new HealthGoalProgress
            {
                PatientHealthGoalId = dto.PatientHealthGoalId,
                RecordedDate        = DateTime.UtcNow,
                Value               = dto.Value,
                Notes               = dto.Notes,
            };
            _ctx.Set<HealthGoalProgress>().Add(entity);
            // The newest recorded value always replaces CurrentValue. Recording 3 and then 5
            // leaves CurrentValue at 5, and Status is not changed here.
            goal.CurrentValue = dto.Value;
            goal.ModifiedAt   = DateTime.UtcNow;
            // The new entry and the goal's changes are written in one SaveChangesAsync call.
            await _ctx.SaveChangesAsync(ct);
            return OperationResult<HealthGoalProgressDto>.Success(new HealthGoalProgressDto
            {
                Id = entity.Id, RecordedDate = entity.RecordedDate, Value = entity.Value, Notes = entity.Notes
            });
        }
        catch (Exception ex) { return OperationResult<HealthGoalProgressDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var entity = await _ctx.Set<PatientHealthGoal>().FindAsync([id], ct);
            if (entity is null) { var r = new OperationResult(); r.AddNotFoundError("PatientHealthGoal"); return r; }
            entity.IsDeleted   = true;
            entity.ModifiedAt  = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Status is sent as the enum member's name, and ProgressPercentage is read from the entity as
    /// it is. Progress entries keep the order in which they were loaded.
    /// </summary>
    private static PatientHealthGoalDto MapGoal(PatientHealthGoal g) => new()
    {
        Id             = g.Id,
        PatientId      = g.PatientId,
        PatientName    = g.Patient?.Name ?? "",
        GoalName       = g.GoalName,
        Description    = g.Description,
        TargetValue    = g.TargetValue,
        CurrentValue   = g.CurrentValue,
        Unit           = g.Unit,
        StartDate      = g.StartDate,
        TargetDate     = g.TargetDate,
        Status         = g.Status.ToString(),
        ProgressPercentage = g.ProgressPercentage,
        ProgressEntries = g.ProgressEntries.Select(p => new HealthGoalProgressDto
        {
            Id = p.Id, RecordedDate = p.RecordedDate, Value = p.Value, Notes = p.Notes
        }).ToList(),
    };
}
