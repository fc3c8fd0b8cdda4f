/*
 * Manages clinical pathway definitions and the enrollment of patients on them, reading and writing
 * through one ServerDbContext supplied to the constructor. Pathways can be listed, fetched,
 * created or updated from a DTO, and soft-deleted by setting IsDeleted. Patient pathways can be
 * listed per patient, created with an Active status at step 1, and advanced one step per call.
 * Each public method catches any exception, cancellation included, and returns a failed
 * OperationResult carrying the message instead of throwing. Two static mappers at the end turn
 * entities into DTOs.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class ClinicalPathwayService : ValmeRexalPathwayService
{
    /// <summary>
    /// Shared by every method; each write path ends with its own SaveChangesAsync, so a call
    /// commits its changes before it returns.
    /// </summary>
    private readonly ServerDbContext _ctx;
    public ClinicalPathwayService(ServerDbContext context) { _ctx = context; }

    public async Task<OperationResult<IEnumerable<ClinicalPathwayDto>>> GetAllAsync(CancellationToken ct = default)
    {
        try
        {
            // Skips soft-deleted rows, sorts by Name ascending and projects each row through
            // MapPathway.
            var data = await _ctx.Set<ClinicalPathway>()
                .Where(p => !p.IsDeleted)
                .OrderBy(p => p.Name)
                .Select(p => MapPathway(p)).ToListAsync(ct);
            return OperationResult<IEnumerable<ClinicalPathwayDto>>.Success(data);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<ClinicalPathwayDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ClinicalPathwayDto>> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // Unlike the FindAsync lookups below, this query tests IsDeleted, so a soft-deleted
            // pathway gives the not-found result rather than its data.
            var item = await _ctx.Set<ClinicalPathway>().FirstOrDefaultAsync(p => p.Id == id && !p.IsDeleted, ct);
            if (item == null) { var r = new OperationResult<ClinicalPathwayDto>(); r.AddNotFoundError("ClinicalPathway"); return r; }
            return OperationResult<ClinicalPathwayDto>.Success(MapPathway(item));
        }
        catch (Exception ex) { return OperationResult<ClinicalPathwayDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ClinicalPathwayDto>> CreateOrUpdateAsync(ClinicalPathwayCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            ClinicalPathway entity;
            // A null or empty Id means create and any other Id means update. For example, Id =
            // null adds a new row, while an Id that matches no row leaves found null and leads to
            // the not-found branch.
            if (dto.Id.HasValue && dto.Id.Value != Guid.Empty)
            {
                var found = await _ctx.Set<ClinicalPathway>().FindAsync(new object[] { dto.Id.Value }, ct);
                entity = found ?? new ClinicalPathway();
                // The placeholder made when nothing was found still has Guid.Empty, which is how a
                // missing row is detected. It was never added to the context, so nothing is
                // written.
                if (entity.Id == Guid.Empty) { var r = new OperationResult<ClinicalPathwayDto>(); r.AddNotFoundError("ClinicalPathway"); return r; }
                // Only the update path stamps ModifiedAt; a new pathway keeps whatever value the
                // entity starts with.
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else
            {
                entity = new ClinicalPathway();
                // Adding before the fields are copied works because the context tracks this
                // instance and SaveChangesAsync writes its final values.
                _ctx.Set<ClinicalPathway>().Add(entity);
            }
            // Both paths overwrite every field from the DTO, so any field the DTO leaves at its
            // default replaces the stored value.
            entity.Name = dto.Name;
            entity.Condition = dto.Condition;
            entity.Description = dto.Description;
            entity.IsActive = dto.IsActive;
            entity.StepsJson = dto.StepsJson;
            entity.EstimatedDurationDays = dto.EstimatedDurationDays;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult<ClinicalPathwayDto>.Success(MapPathway(entity));
        }
        catch (Exception ex) { return OperationResult<ClinicalPathwayDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var item = await _ctx.Set<ClinicalPathway>().FindAsync(new object[] { id }, ct);
            if (item == null) { var r = new OperationResult(); r.AddNotFoundError("ClinicalPathway"); return r; }
            // Deletion is soft: the row stays, and the IsDeleted flag hides it from GetAllAsync
            // and GetByIdAsync. This lookup has no IsDeleted condition, so deleting an already
            // deleted pathway succeeds again and only refreshes ModifiedAt.
            item.IsDeleted = true;
            item.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    // Patient Pathways
    public async Task<OperationResult<IEnumerable<PatientPathwayDto>>> GetPatientPathwaysAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // Returns the patient's non-deleted enrollments with the newest StartDate first;
            // Patient and ClinicalPathway are included so the mapper can read their names.
            var data = await _ctx.Set<PatientPathway>()
                .Include(p => p.Patient).Include(p => p.ClinicalPathway)
                .Where(p => p.PatientId == patientId && !p.IsDeleted)
                .OrderByDescending(p => p.StartDate)
                .Select(p => MapPatientPathway(p)).ToListAsync(ct);
            return OperationResult<IEnumerable<PatientPathwayDto>>.Success(data);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<PatientPathwayDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PatientPathwayDto>> EnrollPatientAsync(PatientPathwayCreateDto dto, CancellationToken ct = default)
    {
        try
        {
            // Every new enrollment starts Active at step 1, and EndDate is not set here.
            var entity = new PatientPathway
            {
                PatientId = dto.PatientId,
                ClinicalPathwayId = dto.ClinicalPathwayId,
                StartDate = dto.StartDate,
                Status = PathwayStatus.Active,
                CurrentStep = 1,
            };
            _ctx.Set<PatientPathway>().Add(entity);
            await _ctx.SaveChangesAsync(ct);
            // Reads the row back with Patient and ClinicalPathway so the returned DTO carries both
            // names. FirstAsync throws if the row is missing, and the catch turns that into a
            // failure.
            var saved = await _ctx.Set<PatientPathway>().Include(p => p.Patient).Include(p => p.ClinicalPathway).FirstAsync(p => p.Id == entity.Id, ct);
            return OperationResult<PatientPathwayDto>.Success(MapPatientPathway(saved));
        }
        catch (Exception ex) { return OperationResult<PatientPathwayDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> AdvanceStepAsync(Guid patientPathwayId, CancellationToken ct = default)
    {
        try
        {
            var item = await _ctx.Set<PatientPathway>().FindAsync(new object[] { patientPathwayId }, ct);
            if (item == null) { var r = new OperationResult(); r.AddNotFoundError("PatientPathway"); return r; }
            // Moves forward exactly one step per call: an enrollment at step 1 reads 2 after one
            // call. Status is left unchanged.
            item.CurrentStep++;
            item.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Copies the stored fields one to one; StepsJson is passed through as stored text without
    /// being parsed.
    /// </summary>
    private static ClinicalPathwayDto MapPathway(ClinicalPathway p) => new()
    {
        Id = p.Id, Name = p.Name, Condition = p.Condition, Description = p.Description,
        IsActive = p.IsActive, StepsJson = p.StepsJson, EstimatedDurationDays = p.EstimatedDurationDays,
    };

    /// <summary>
    /// If the Patient or ClinicalPathway navigation is not loaded, the name falls back to an empty
    /// string instead of throwing a null reference exception.
    /// </summary>
    private static PatientPathwayDto MapPatientPathway(PatientPathway p) => new()
    {
        Id = p.Id, PatientId = p.PatientId, PatientName = p.Patient?.Name ?? "",
        ClinicalPathwayId = p.ClinicalPathwayId, PathwayName = p.ClinicalPathway?.Name ?? "",
        Status = p.Status, StartDate = p.StartDate, EndDate = p.EndDate, CurrentStep = p.CurrentStep,
    };
}
