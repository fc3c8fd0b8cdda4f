/*
 * Manages a patient's health goals and the progress entries recorded against them, returning every
 * outcome as an OperationResult. Goals and progress entries each go through their own repository,
 * which both ends of AddProgressAsync use. AddProgressAsync first checks that the goal exists,
 * then stores the entry, then copies its value onto the goal. Exceptions never escape: each public
 * method catches them and returns a failure that carries the exception message, while a missing
 * goal is reported through a not-found error.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations
{
    public class HealthGoalService : IHealthGoalService
    {
        /// <summary>
        /// Goal repository, used for reads through Query, lookups by id, and all writes to goals.
        /// </summary>
        private readonly IRepository<PatientHealthGoal> _goalRepo;
        /// <summary>
        /// Progress-entry repository; it is only written to, when AddProgressAsync adds an entry.
        /// </summary>
        private readonly IRepository<HealthGoalProgress> _progressRepo;

        public HealthGoalService(IRepository<PatientHealthGoal> goalRepo, IRepository<HealthGoalProgress> progressRepo)
        { _goalRepo = goalRepo; _progressRepo = progressRepo; }

        /// <summary>
        /// Eager-loads the patient, the setting employee and the progress entries so MapGoalToDto
        /// can fill in names and ProgressCount; goals come newest first by CreatedAt, and a patient
        /// with no goals yields a successful empty list.
        /// </summary>
        public async Task<OperationResult<IEnumerable<PatientHealthGoalDto>>> GetPatientGoalsAsync(Guid patientId, CancellationToken cancellationToken = default)
        {
            try
            {
                var items = await _goalRepo.Query().Include(g => g.Patient).Include(g => g.SetByEmployee).Include(g => g.ProgressEntries)
                    .Where(g => g.PatientId == patientId).OrderByDescending(g => g.CreatedAt).ToListAsync(cancellationToken);
                return OperationResult<IEnumerable<PatientHealthGoalDto>>.Success(items.Select(MapGoalToDto));
            }
            catch (Exception ex) { return OperationResult<IEnumerable<PatientHealthGoalDto>>.Failure(ex.Message); }
        }

        /// <summary>
        /// Notes and StartDate are not copied from the dto, so the new goal gets whatever defaults
        /// the entity or repository gives them.
        /// </summary>
        public async Task<OperationResult<PatientHealthGoalDto>> CreateGoalAsync(PatientHealthGoalDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                var entity = new PatientHealthGoal
                {
                    PatientId = dto.PatientId,
                    GoalType = dto.GoalType,
                    Description = dto.Description,
                    TargetValue = dto.TargetValue,
                    CurrentValue = dto.CurrentValue,
                    Unit = dto.Unit,
                    Status = Enum.TryParse<HealthGoalStatus>(dto.Status, out var s) ? s : HealthGoalStatus.Active,
                    TargetDate = dto.TargetDate
                };
                // The dto is built from the entity AddAsync returns; unless that entity already
                // has Patient or SetByEmployee set, the two names come back null.
                var created = await _goalRepo.AddAsync(entity, cancellationToken);
                return OperationResult<PatientHealthGoalDto>.Success(MapGoalToDto(created));
            }
            catch (Exception ex) { return OperationResult<PatientHealthGoalDto>.Failure(ex.Message); }
        }

        /// <summary>
        /// PatientId and GoalType are left unchanged; a missing goal yields a not-found result
        /// rather than an exception.
        /// </summary>
        public async Task<OperationResult<PatientHealthGoalDto>> UpdateGoalAsync(Guid id, PatientHealthGoalDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                var entity = await _goalRepo.GetByIdAsync(id, cancellationToken);
                if (entity == null) { var r = new OperationResult<PatientHealthGoalDto>(); r.AddNotFoundError("PatientHealthGoal"); return r; }

                entity.Description = dto.Description;
                entity.TargetValue = dto.TargetValue;
                entity.CurrentValue = dto.CurrentValue;
                entity.Unit = dto.Unit;
                entity.TargetDate = dto.TargetDate;
                // An unparseable or null Status keeps the current status instead of resetting it,
                // unlike CreateGoalAsync, which falls back to Active.
                entity.Status = Enum.TryParse<HealthGoalStatus>(dto.Status, out var s) ? s : entity.Status;
                entity.ModifiedAt = DateTime.UtcNow;
                await _goalRepo.UpdateAsync(entity, cancellationToken);
                return OperationResult<PatientHealthGoalDto>.Success(MapGoalToDto(entity));
            }
            catch (Exception ex) { return OperationResult<PatientHealthGoalDto>.Failure(ex.Message); }
        }

        /// <summary>
        /// Any exception DeleteAsync throws, including one for an unknown id, becomes a failure
        /// carrying its message.
        /// </summary>
        public async Task<OperationResult> DeleteGoalAsync(Guid id, CancellationToken cancellationToken = default)
        {
            try { await _goalRepo.DeleteAsync(id, cancellationToken); return OperationResult.Success(); }
            catch (Exception ex) { return OperationResult.Failure(ex.Message); }
        }

        /// <summary>
        /// A not-found result is returned before anything is written, so no entry is stored for a
        /// goal that does not exist.
        /// </summary>
        public async Task<OperationResult<HealthGoalProgressDto>> AddProgressAsync(HealthGoalProgressDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                var goal = await _goalRepo.GetByIdAsync(dto.PatientHealthGoalId, cancellationToken);
                if (goal == null) { var r = new OperationResult<HealthGoalProgressDto>(); r.AddNotFoundError("PatientHealthGoal"); return r; }

                var entity = new HealthGoalProgress
                {
                    PatientHealthGoalId = dto.PatientHealthGoalId,
                    Value = dto.Value,
                    Notes = dto.Notes,
                    RecordedByPatient = dto.RecordedByPatient
                };
                var created = await _progressRepo.AddAsync(entity, cancellationToken);

                // Update current value on goal
                goal.CurrentValue = dto.Value;
                // CurrentValue is overwritten with the newest reading, not accumulated: a goal at
                // 80 that gets an entry of 78 ends at 78.
                goal.ModifiedAt = DateTime.UtcNow;
                await _goalRepo.UpdateAsync(goal, cancellationToken);

                // RecordedDate is read from the stored entity, since the value in the dto is never
                // copied onto it.
                return OperationResult<HealthGoalProgressDto>.Success(new HealthGoalProgressDto
                {
                    Id = created.Id,
                    PatientHealthGoalId = created.PatientHealthGoalId,
                    Value = created.Value,
                    RecordedDate = created.RecordedDate,
                    RecordedByPatient = created.RecordedByPatient,
                    Notes = created.Notes
                });
            }
            catch (Exception ex) { return OperationResult<HealthGoalProgressDto>.Failure(ex.Message); }
        }

        /// <summary>
        /// The null-conditional reads let goals loaded without their navigations map safely, giving
        /// null names and a ProgressCount of 0.
        /// </summary>
        private static PatientHealthGoalDto MapGoalToDto(PatientHealthGoal g) => new()
        {
            Id = g.Id, PatientId = g.PatientId, PatientName = g.Patient?.Name,
            GoalType = g.GoalType, Description = g.Description,
            TargetValue = g.TargetValue, CurrentValue = g.CurrentValue, Unit = g.Unit,
            StartDate = g.StartDate, TargetDate = g.TargetDate,
            Status = g.Status.ToString(),
            SetByEmployeeName = g.SetByEmployee?.Name, Notes = g.Notes,
            ProgressCount = g.ProgressEntries?.Count ?? 0
        };
    }
}
