/*
 * Stores and reads dictation sessions for patients through the Entity Framework context passed to
 * the constructor, and turns each row into a DictationSessionDto via MapDictation. Every public
 * method wraps its work in a try block and returns an OperationResult. Database errors and
 * cancellations therefore come back as a Failure carrying the exception message instead of being
 * thrown. Sessions are soft-deleted by a flag: the list and update queries filter it out, but key
 * lookups through FindAsync do not. A session is created in Recording status and reaches Completed
 * through an update or through approval.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class DictationService : IDictationService
{
    /// <summary>
    /// Shared by every method; the context tracks the entities it loads, so field changes made to
    /// them are written by the SaveChangesAsync call in the same method.
    /// </summary>
    private readonly ServerDbContext _ctx;
    public DictationService(ServerDbContext context) { _ctx = context; }

    public async Task<OperationResult<IEnumerable<DictationSessionDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // Returns only the patient's non-deleted sessions, newest StartedAt first; an unknown
            // patient id gives a successful empty list, not a not-found error.
            var list = await _ctx.Set<DictationSession>()
                .Include(d => d.Patient)
                .Where(d => d.PatientId == patientId && !d.IsDeleted)
                .OrderByDescending(d => d.StartedAt)
                .Select(d => MapDictation(d))
                .ToListAsync(ct);
            return OperationResult<IEnumerable<DictationSessionDto>>.Success(list);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<DictationSessionDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<DictationSessionDto>> StartSessionAsync(DictationSessionCreateDto dto, CancellationToken ct = default)
    {
        try
        {
            // A new session always starts in Recording status with a UTC start time; transcripts,
            // duration and CompletedAt are not set here.
            var entity = new DictationSession
            {
                PatientId = dto.PatientId, ExaminationId = dto.ExaminationId,
                Status = DictationStatus.Recording, TargetField = dto.TargetField,
                Language = dto.Language, StartedAt = DateTime.UtcNow
            };
            _ctx.Set<DictationSession>().Add(entity);
            await _ctx.SaveChangesAsync(ct);
            // The saved row is read back with its Patient included so MapDictation can fill
            // PatientName; FirstAsync throws if the row is not found, and the catch turns that
            // into a Failure.
            return OperationResult<DictationSessionDto>.Success(MapDictation(
                await _ctx.Set<DictationSession>().Include(d => d.Patient)
                .FirstAsync(d => d.Id == entity.Id, ct)));
        }
        catch (Exception ex) { return OperationResult<DictationSessionDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<DictationSessionDto>> UpdateSessionAsync(DictationSessionUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            // A soft-deleted session is treated as missing and gets the same not-found result as
            // an unknown id.
            var entity = await _ctx.Set<DictationSession>()
                .Include(d => d.Patient)
                .FirstOrDefaultAsync(d => d.Id == dto.Id && !d.IsDeleted, ct);
            if (entity == null) { var nf = new OperationResult<DictationSessionDto>(); nf.AddNotFoundError("DictationSession"); return nf; }
            // The DTO's transcripts, status and duration overwrite the stored values as they are,
            // so a caller must send the full current values, not just the changes.
            entity.RawTranscript = dto.RawTranscript;
            entity.EditedTranscript = dto.EditedTranscript;
            entity.Status = dto.Status;
            entity.DurationSeconds = dto.DurationSeconds;
            // CompletedAt is stamped only when the new status is Completed; for any other status
            // the earlier CompletedAt is left as it was.
            if (dto.Status == DictationStatus.Completed) entity.CompletedAt = DateTime.UtcNow;
            entity.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            // Maps the tracked entity that was loaded with Patient above, so no second query is
            // needed here.
            return OperationResult<DictationSessionDto>.Success(MapDictation(entity));
        }
        catch (Exception ex) { return OperationResult<DictationSessionDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // FindAsync looks up by key only and does not check IsDeleted, so deleting an already
            // deleted session still succeeds and refreshes ModifiedAt.
            var entity = await _ctx.Set<DictationSession>().FindAsync(new object[] { id }, ct);
            if (entity == null) { var nf = new OperationResult(); nf.AddNotFoundError("DictationSession"); return nf; }
            // The row is kept and only flagged; queries that filter on IsDeleted stop returning
            // it.
            entity.IsDeleted = true;
            entity.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<DictationSessionDto>>> GetSessionsAsync(CancellationToken ct = default)
    {
        try
        {
            var list = await _ctx.Set<DictationSession>()
                .Include(d => d.Patient)
                .Where(d => !d.IsDeleted)
                .OrderByDescending(d => d.StartedAt)
                .Select(d => MapDictation(d))
                .ToListAsync(ct);
            return OperationResult<IEnumerable<DictationSessionDto>>.Success(list);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<DictationSessionDto>>.Failure(ex.Message); }
    }

    /// <summary>
    /// Runs the same query and returns the same result as GetByPatientAsync, reached through a
    /// second interface member.
    /// </summary>
    public Task<OperationResult<IEnumerable<DictationSessionDto>>> GetPatientSessionsAsync(Guid patientId, CancellationToken ct = default)
        => GetByPatientAsync(patientId, ct);

    public async Task<OperationResult<DictationSessionDto>> CreateOrUpdateSessionAsync(DictationSessionCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            // A present Id means update and an absent one means create; unlike UpdateSessionAsync,
            // the update branch leaves Status, DurationSeconds and CompletedAt unchanged.
            if (dto.Id.HasValue)
            {
                var entity = await _ctx.Set<DictationSession>()
                    .Include(d => d.Patient)
                    .FirstOrDefaultAsync(d => d.Id == dto.Id.Value && !d.IsDeleted, ct);
                if (entity == null) { var nf = new OperationResult<DictationSessionDto>(); nf.AddNotFoundError("DictationSession"); return nf; }
                entity.TargetField = dto.TargetField;
                entity.RawTranscript = dto.RawTranscript;
                entity.EditedTranscript = dto.EditedTranscript;
                entity.Language = dto.Language;
                entity.ModifiedAt = DateTime.UtcNow;
                await _ctx.SaveChangesAsync(ct);
                return OperationResult<DictationSessionDto>.Success(MapDictation(entity));
            }
            else
            {
                // The create branch takes only PatientId, TargetField, RawTranscript and Language
                // from the DTO and starts the session in Recording.
                var entity = new DictationSession
                {
                    PatientId = dto.PatientId,
                    Status = DictationStatus.Recording,
                    TargetField = dto.TargetField,
                    RawTranscript = dto.RawTranscript,
                    Language = dto.Language,
                    StartedAt = DateTime.UtcNow
                };
                _ctx.Set<DictationSession>().Add(entity);
                await _ctx.SaveChangesAsync(ct);
                // Read back with Patient included for the same reason as in StartSessionAsync.
                return OperationResult<DictationSessionDto>.Success(MapDictation(
                    await _ctx.Set<DictationSession>().Include(d => d.Patient)
                    .FirstAsync(d => d.Id == entity.Id, ct)));
            }
        }
        catch (Exception ex) { return OperationResult<DictationSessionDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> ApproveTranscriptionAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // Any session found by key, in any status, is marked Completed and stamped with the
            // current UTC time; the transcript is not checked.
            var entity = await _ctx.Set<DictationSession>().FindAsync(new object[] { id }, ct);
            if (entity == null) { var nf = new OperationResult(); nf.AddNotFoundError("DictationSession"); return nf; }
            entity.Status = DictationStatus.Completed;
            entity.CompletedAt = DateTime.UtcNow;
            entity.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Static mapper shared by every read and write path; PatientName becomes an empty string when
    /// Patient is null.
    /// </summary>
    private static DictationSessionDto MapDictation(DictationSession d) => new()
    {
        Id = d.Id, PatientId = d.PatientId, PatientName = d.Patient?.Name ?? "",
        ExaminationId = d.ExaminationId, Status = d.Status, TargetField = d.TargetField,
        RawTranscript = d.RawTranscript, EditedTranscript = d.EditedTranscript,
        StartedAt = d.StartedAt, CompletedAt = d.CompletedAt,
        DurationSeconds = d.DurationSeconds, Language = d.Language
    };
}
