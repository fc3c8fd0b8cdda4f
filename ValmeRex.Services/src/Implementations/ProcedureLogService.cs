/*
 * Reads and writes patients' procedure log records directly through ServerDbContext, saving with
 * SaveChangesAsync after each write. Reads skip rows flagged IsDeleted and load the related
 * Patient so the DTO can show the patient's name, and deletion only sets that flag. One method
 * both creates and updates, choosing by whether the DTO carries a non-empty Id, then reloads the
 * saved row so the returned DTO reflects the database. Every public method turns any exception
 * into a failed OperationResult holding its message.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class ProcedureLogService : IProcedureLogService
{
    private readonly ServerDbContext _ctx;
    public ProcedureLogService(ServerDbContext context) { _ctx = context; }

    public async Task<OperationResult<IEnumerable<ProcedureLogDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // Soft-deleted logs are filtered out and the list is ordered newest ProcedureDate
            // first; MapProc sits in the final Select, so it runs on each loaded row rather than
            // in SQL.
            var items = await _ctx.Set<ProcedureLog>().Include(p => p.Patient)
                .Where(p => p.PatientId == patientId && !p.IsDeleted).OrderByDescending(p => p.ProcedureDate)
                .Select(p => MapProc(p)).ToListAsync(ct);
            return OperationResult<IEnumerable<ProcedureLogDto>>.Success(items);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<ProcedureLogDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ProcedureLogDto>> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // FirstOrDefaultAsync is used so the IsDeleted test and the Patient include both
            // apply; a soft-deleted id is reported as not found.
            var p = await _ctx.Set<ProcedureLog>().Include(x => x.Patient).FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted, ct);
            if (p == null) { var notFound = new OperationResult<ProcedureLogDto>(); notFound.AddNotFoundError("ProcedureLog"); return notFound; }
            return OperationResult<ProcedureLogDto>.Success(MapProc(p));
        }
        catch (Exception ex) { return OperationResult<ProcedureLogDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ProcedureLogDto>> CreateOrUpdateAsync(ProcedureLogCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            ProcedureLog entity;
            // A null Id or Guid.Empty both mean create; any other value means update that record.
            if (dto.Id.HasValue && dto.Id != Guid.Empty)
            {
                // When FindAsync returns null, a fresh ProcedureLog takes its place, and the
                // Guid.Empty test on its Id below is what turns that case into a not-found result;
                // that object is never added to the context.
                entity = await _ctx.Set<ProcedureLog>().FindAsync(new object[] { dto.Id.Value }, ct) ?? new ProcedureLog();
                if (entity.Id == Guid.Empty) { var notFound = new OperationResult<ProcedureLogDto>(); notFound.AddNotFoundError("ProcedureLog"); return notFound; }
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else
            {
                entity = new ProcedureLog();
                // The new entity is tracked before its fields are set, so SaveChangesAsync inserts
                // it with the values assigned below.
                _ctx.Set<ProcedureLog>().Add(entity);
            }
            // Every field is overwritten from the DTO on both paths, so values the DTO leaves
            // empty are cleared on update.
            entity.PatientId = dto.PatientId; entity.ExaminationId = dto.ExaminationId;
            entity.ProcedureName = dto.ProcedureName; entity.ProcedureCode = dto.ProcedureCode;
            entity.ProcedureDate = dto.ProcedureDate; entity.PerformedBy = dto.PerformedBy;
            entity.Assistant = dto.Assistant; entity.AnesthesiaType = dto.AnesthesiaType;
            entity.DurationMinutes = dto.DurationMinutes; entity.Outcome = dto.Outcome;
            entity.Complications = dto.Complications; entity.OperativeNotes = dto.OperativeNotes;
            entity.PostOpInstructions = dto.PostOpInstructions; entity.FollowUpDate = dto.FollowUpDate;
            await _ctx.SaveChangesAsync(ct);
            // Reloads with Patient included so the result's PatientName matches the saved
            // PatientId; FirstAsync expects the row just saved to be found.
            var saved = await _ctx.Set<ProcedureLog>().Include(x => x.Patient).FirstAsync(x => x.Id == entity.Id, ct);
            return OperationResult<ProcedureLogDto>.Success(MapProc(saved));
        }
        catch (Exception ex) { return OperationResult<ProcedureLogDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var e = await _ctx.Set<ProcedureLog>().FindAsync(new object[] { id }, ct);
            if (e == null) { var notFound = new OperationResult(); notFound.AddNotFoundError("ProcedureLog"); return notFound; }
            // The row stays in the table with IsDeleted set and ModifiedAt stamped, and the reads
            // above stop returning it.
            e.IsDeleted = true; e.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// PatientName falls back to an empty string when Patient is not loaded; ExaminationId and
    /// Assistant are written by CreateOrUpdateAsync but not copied into the DTO.
    /// </summary>
    private static ProcedureLogDto MapProc(ProcedureLog p) => new()
    {
        Id = p.Id, PatientId = p.PatientId, PatientName = p.Patient?.Name ?? "",
        ProcedureName = p.ProcedureName, ProcedureCode = p.ProcedureCode, ProcedureDate = p.ProcedureDate,
        PerformedBy = p.PerformedBy, AnesthesiaType = p.AnesthesiaType,
        DurationMinutes = p.DurationMinutes, Outcome = p.Outcome, Complications = p.Complications,
        OperativeNotes = p.OperativeNotes, PostOpInstructions = p.PostOpInstructions, FollowUpDate = p.FollowUpDate
    };
}
