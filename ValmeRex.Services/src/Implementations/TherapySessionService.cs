/*
 * Reads and writes therapy sessions and their goals through one ServerDbContext and reports every
 * outcome as an OperationResult instead of throwing. Session queries eagerly load Patient and
 * Goals so MapSession can fill the patient name and nested goal DTOs; goal queries load no
 * navigations and go through MapGoal. Each public method catches any exception, including
 * cancellation through the token, and turns it into a Failure carrying the exception message. Each
 * write is saved at once with SaveChangesAsync. A new session is numbered by counting the
 * patient's earlier sessions in the same treatment series.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Services.Interfaces;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class TherapySessionService : ITherapySessionService
{
    /// <summary>
    /// Shared by every method; entities loaded or added here are tracked, so edits made before
    /// SaveChangesAsync are what get persisted.
    /// </summary>
    private readonly ServerDbContext _context;

    public TherapySessionService(ServerDbContext context)
    {
        _context = context;
    }

    public async Task<OperationResult<IEnumerable<TherapySessionDto>>> GetSessionsByPatientAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // Patient and Goals are included because MapSession reads both; a patient with no
            // sessions yields a successful empty sequence, newest session first otherwise.
            var sessions = await _context.TherapySessions
                .Include(s => s.Patient)
                .Include(s => s.Goals)
                .Where(s => s.PatientId == patientId)
                .OrderByDescending(s => s.SessionDate)
                .ToListAsync(ct);
            
            return OperationResult<IEnumerable<TherapySessionDto>>.Success(sessions.Select(MapSession));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<TherapySessionDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<TherapySessionDto>>> GetSessionsByDateRangeAsync(DateTime start, DateTime end, CancellationToken ct = default)
    {
        try
        {
            // Both bounds are inclusive, and only the upper bound is passed through
            // DateRanges.EndOfDay before the comparison, while start is used exactly as given.
            var sessions = await _context.TherapySessions
                .Include(s => s.Patient)
                .Include(s => s.Goals)
                .Where(s => s.SessionDate >= start && s.SessionDate <= DateRanges.EndOfDay(end))
                .OrderByDescending(s => s.SessionDate)
                .ToListAsync(ct);
            
            return OperationResult<IEnumerable<TherapySessionDto>>.Success(sessions.Select(MapSession));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<TherapySessionDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<TherapySessionDto>> GetSessionByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var s = await _context.TherapySessions
                .Include(s => s.Patient)
                .Include(s => s.Goals)
                .FirstOrDefaultAsync(s => s.Id == id, ct);
            
            // A missing session is reported as a plain Failure message here, whereas the delete
            // methods report absence through AddNotFoundError.
            if (s == null) return OperationResult<TherapySessionDto>.Failure("Therapy session not found.");
            return OperationResult<TherapySessionDto>.Success(MapSession(s));
        }
        catch (Exception ex) { return OperationResult<TherapySessionDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<TherapySessionDto>> CreateSessionAsync(TherapySessionCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            // The new SessionNumber is this count plus one, matching on both PatientId and
            // TreatmentSeriesId; for example, three existing sessions in that series give the new
            // session number 4.
            var existingSessionsCount = await _context.TherapySessions
                .CountAsync(s => s.PatientId == dto.PatientId && s.TreatmentSeriesId == dto.TreatmentSeriesId, ct);
            
            var session = new TherapySession
            {
                PatientId = dto.PatientId,
                TreatmentSeriesId = dto.TreatmentSeriesId,
                SessionDate = dto.SessionDate ?? DateTime.UtcNow,
                DurationMinutes = dto.DurationMinutes,
                TherapyType = dto.TherapyType,
                Subjective = dto.Subjective,
                Objective = dto.Objective,
                Assessment = dto.Assessment,
                Plan = dto.Plan,
                SessionNumber = existingSessionsCount + 1,
                PainLevelStart = dto.PainLevelStart,
                PainLevelEnd = dto.PainLevelEnd,
                FunctionalScore = dto.FunctionalScore,
                GoalsProgress = dto.GoalsProgress,
                Status = dto.Status
            };
            
            _context.TherapySessions.Add(session);
            await _context.SaveChangesAsync(ct);
            
            // Reloading after the save brings in Patient and Goals for the returned DTO;
            // FirstAsync throws if the row is absent, and the catch turns that into a Failure.
            var result = await _context.TherapySessions
                .Include(s => s.Patient)
                .Include(s => s.Goals)
                .FirstAsync(s => s.Id == session.Id, ct);
            
            return OperationResult<TherapySessionDto>.Success(MapSession(result));
        }
        catch (Exception ex) { return OperationResult<TherapySessionDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<TherapySessionDto>> UpdateSessionAsync(TherapySessionCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            // Updates need an Id in the DTO; without one nothing is queried.
            if (dto.Id == null) return OperationResult<TherapySessionDto>.Failure("Session ID required.");
            
            // Navigations are included so the same tracked entity can be mapped after saving
            // without a second query.
            var session = await _context.TherapySessions
                .Include(s => s.Patient)
                .Include(s => s.Goals)
                .FirstOrDefaultAsync(s => s.Id == dto.Id.Value, ct);
            
            if (session == null) return OperationResult<TherapySessionDto>.Failure("Therapy session not found.");
            
            // Every field below is overwritten with the DTO value, nulls included, except
            // SessionDate, which keeps its stored value when the DTO has none; PatientId and
            // SessionNumber are never changed by an update.
            session.TreatmentSeriesId = dto.TreatmentSeriesId;
            session.SessionDate = dto.SessionDate ?? session.SessionDate;
            session.DurationMinutes = dto.DurationMinutes;
            session.TherapyType = dto.TherapyType;
            session.Subjective = dto.Subjective;
            session.Objective = dto.Objective;
            session.Assessment = dto.Assessment;
            session.Plan = dto.Plan;
            session.PainLevelStart = dto.PainLevelStart;
            session.PainLevelEnd = dto.PainLevelEnd;
            session.FunctionalScore = dto.FunctionalScore;
            session.GoalsProgress = dto.GoalsProgress;
            session.Status = dto.Status;
            // Modification time is recorded in UTC, the same clock CreateSessionAsync uses for its
            // default date.
            session.ModifiedAt = DateTime.UtcNow;
            
            await _context.SaveChangesAsync(ct);
            return OperationResult<TherapySessionDto>.Success(MapSession(session));
        }
        catch (Exception ex) { return OperationResult<TherapySessionDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteSessionAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // FindAsync looks up by primary key and can return an already tracked entity without a
            // database round trip.
            var s = await _context.TherapySessions.FindAsync(new object[] { id }, ct);
            if (s == null)
            {
                // Absence is signalled through AddNotFoundError on a new result rather than
                // through Failure, giving callers a distinct not-found error.
                var notFound = new OperationResult();
                notFound.AddNotFoundError("TherapySession");
                return notFound;
            }
            _context.TherapySessions.Remove(s);
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<TherapyGoalDto>>> GetGoalsByPatientAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // Goals are matched by PatientId only, so goals linked to any of the patient's
            // sessions or to none are all returned, newest CreatedAt first.
            var goals = await _context.TherapyGoals
                .Where(g => g.PatientId == patientId)
                .OrderByDescending(g => g.CreatedAt)
                .ToListAsync(ct);
            return OperationResult<IEnumerable<TherapyGoalDto>>.Success(goals.Select(MapGoal));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<TherapyGoalDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<TherapyGoalDto>> CreateGoalAsync(TherapyGoalCreateDto dto, CancellationToken ct = default)
    {
        try
        {
            // Every new goal starts in the Active state; CurrentProgress is left unset until
            // UpdateGoalStatusAsync supplies it.
            var goal = new TherapyGoal
            {
                PatientId = dto.PatientId,
                TherapySessionId = dto.TherapySessionId,
                Description = dto.Description,
                TargetMetric = dto.TargetMetric,
                Status = TherapyGoalStatus.Active,
                TargetDate = dto.TargetDate
            };
            _context.TherapyGoals.Add(goal);
            await _context.SaveChangesAsync(ct);
            // The DTO is built from the entity just saved, so no reload is needed because goals
            // carry no navigation data in MapGoal.
            return OperationResult<TherapyGoalDto>.Success(MapGoal(goal));
        }
        catch (Exception ex) { return OperationResult<TherapyGoalDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<TherapyGoalDto>> UpdateGoalStatusAsync(Guid id, TherapyGoalStatus status, string? currentProgress = null, CancellationToken ct = default)
    {
        try
        {
            var goal = await _context.TherapyGoals.FindAsync(new object[] { id }, ct);
            if (goal == null) return OperationResult<TherapyGoalDto>.Failure("Goal not found.");
            
            goal.Status = status;
            // Status is always replaced, but a null currentProgress keeps the stored progress text
            // instead of clearing it.
            if (currentProgress != null) goal.CurrentProgress = currentProgress;
            goal.ModifiedAt = DateTime.UtcNow;
            
            await _context.SaveChangesAsync(ct);
            return OperationResult<TherapyGoalDto>.Success(MapGoal(goal));
        }
        catch (Exception ex) { return OperationResult<TherapyGoalDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteGoalAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // Same lookup and not-found handling as DeleteSessionAsync, reported under the name
            // TherapyGoal.
            var g = await _context.TherapyGoals.FindAsync(new object[] { id }, ct);
            if (g == null)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("TherapyGoal");
                return notFound;
            }
            _context.TherapyGoals.Remove(g);
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Tolerates unloaded navigations: a null Patient gives an empty PatientName and null Goals
    /// give an empty list rather than null.
    /// </summary>
    private static TherapySessionDto MapSession(TherapySession s) => new()
    {
        Id = s.Id,
        PatientId = s.PatientId,
        PatientName = s.Patient?.Name ?? "",
        TreatmentSeriesId = s.TreatmentSeriesId,
        SessionDate = s.SessionDate,
        DurationMinutes = s.DurationMinutes,
        TherapyType = s.TherapyType,
        Subjective = s.Subjective,
        Objective = s.Objective,
        Assessment = s.Assessment,
        Plan = s.Plan,
        SessionNumber = s.SessionNumber,
        PainLevelStart = s.PainLevelStart,
        PainLevelEnd = s.PainLevelEnd,
        FunctionalScore = s.FunctionalScore,
        GoalsProgress = s.GoalsProgress,
        Status = s.Status,
        Goals = s.Goals?.Select(MapGoal).ToList() ?? []
    };

    /// <summary>
    /// The session link and timestamps on the entity are not copied into the goal DTO.
    /// </summary>
    private static TherapyGoalDto MapGoal(TherapyGoal g) => new()
    {
        Id = g.Id,
        PatientId = g.PatientId,
        Description = g.Description,
        TargetMetric = g.TargetMetric,
        CurrentProgress = g.CurrentProgress,
        Status = g.Status,
        TargetDate = g.TargetDate
    };
}
