/*
 * Keeps infection records for patients, using one ServerDbContext supplied to the constructor for
 * every read and write. Records can be listed in full or per patient, fetched by Id, created or
 * updated from a DTO, and soft-deleted through IsDeleted. Reads skip soft-deleted rows, include
 * the Patient so the patient's name reaches the DTO, and list the latest DetectionDate first. Each
 * public method catches any exception, cancellation included, and returns a failed OperationResult
 * with its message.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class InfectionControlService : IInfectionControlService
{
    private readonly ServerDbContext _ctx;
    public InfectionControlService(ServerDbContext context) { _ctx = context; }

    public async Task<OperationResult<IEnumerable<InfectionRecordDto>>> GetAllAsync(CancellationToken ct = default)
    {
        try
        {
            // Returns every non-deleted record across all patients, latest detection first, with
            // no paging.
            var data = await _ctx.Set<InfectionRecord>()
                .Include(i => i.Patient)
                .Where(i => !i.IsDeleted)
                .OrderByDescending(i => i.DetectionDate)
                .Select(i => MapInfection(i)).ToListAsync(ct);
            return OperationResult<IEnumerable<InfectionRecordDto>>.Success(data);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<InfectionRecordDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<InfectionRecordDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // Same query as GetAllAsync but limited to one patient; an unknown patient Id gives an
            // empty successful list, not an error.
            var data = await _ctx.Set<InfectionRecord>()
                .Include(i => i.Patient)
                .Where(i => i.PatientId == patientId && !i.IsDeleted)
                .OrderByDescending(i => i.DetectionDate)
                .Select(i => MapInfection(i)).ToListAsync(ct);
            return OperationResult<IEnumerable<InfectionRecordDto>>.Success(data);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<InfectionRecordDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<InfectionRecordDto>> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var item = await _ctx.Set<InfectionRecord>()
                .Include(i => i.Patient)
                .FirstOrDefaultAsync(i => i.Id == id && !i.IsDeleted, ct);
            // A soft-deleted record is reported as not found because the query tests IsDeleted.
            if (item == null) { var r = new OperationResult<InfectionRecordDto>(); r.AddNotFoundError("InfectionRecord"); return r; }
            return OperationResult<InfectionRecordDto>.Success(MapInfection(item));
        }
        catch (Exception ex) { return OperationResult<InfectionRecordDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<InfectionRecordDto>> CreateOrUpdateAsync(InfectionRecordCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            InfectionRecord entity;
            // Creates a record when Id is null or Guid.Empty and updates otherwise. An Id with no
            // matching row leaves the placeholder at Guid.Empty, which returns not-found before
            // anything is saved.
            if (dto.Id.HasValue && dto.Id.Value != Guid.Empty)
            {
                var found = await _ctx.Set<InfectionRecord>().FindAsync(new object[] { dto.Id.Value }, ct);
                entity = found ?? new InfectionRecord();
                if (entity.Id == Guid.Empty) { var r = new OperationResult<InfectionRecordDto>(); r.AddNotFoundError("InfectionRecord"); return r; }
                // Only updates stamp ModifiedAt.
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else
            {
                entity = new InfectionRecord();
                _ctx.Set<InfectionRecord>().Add(entity);
            }
            // Every field listed here, PatientId included, is replaced from the DTO, so an update
            // can move a record to another patient.
            entity.PatientId = dto.PatientId;
            entity.Type = dto.Type;
            entity.Status = dto.Status;
            entity.OrganismName = dto.OrganismName;
            entity.DetectionDate = dto.DetectionDate;
            entity.ResolutionDate = dto.ResolutionDate;
            entity.Source = dto.Source;
            entity.AntibioticUsed = dto.AntibioticUsed;
            entity.IsHealthcareAssociated = dto.IsHealthcareAssociated;
            entity.ControlMeasures = dto.ControlMeasures;
            entity.LabResults = dto.LabResults;
            entity.Notes = dto.Notes;
            entity.IsReportable = dto.IsReportable;
            await _ctx.SaveChangesAsync(ct);
            // Reads the row back with Patient included so the returned DTO gets the patient name.
            // FirstAsync throws if the row is gone, and the catch turns that into a failure.
            var saved = await _ctx.Set<InfectionRecord>().Include(i => i.Patient).FirstAsync(i => i.Id == entity.Id, ct);
            return OperationResult<InfectionRecordDto>.Success(MapInfection(saved));
        }
        catch (Exception ex) { return OperationResult<InfectionRecordDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var item = await _ctx.Set<InfectionRecord>().FindAsync(new object[] { id }, ct);
            if (item == null) { var r = new OperationResult(); r.AddNotFoundError("InfectionRecord"); return r; }
            // Deletion is soft: the row remains but is hidden from the three read methods by their
            // IsDeleted test. This lookup has no such test, so repeating the delete succeeds and
            // refreshes ModifiedAt.
            item.IsDeleted = true;
            item.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Builds the DTO from the entity's fields, using an empty patient name when Patient is not
    /// loaded.
    /// </summary>
    private static InfectionRecordDto MapInfection(InfectionRecord i) => new()
    {
        Id = i.Id, PatientId = i.PatientId, PatientName = i.Patient?.Name ?? "",
        Type = i.Type, Status = i.Status, OrganismName = i.OrganismName,
        DetectionDate = i.DetectionDate, ResolutionDate = i.ResolutionDate,
        AntibioticUsed = i.AntibioticUsed, IsHealthcareAssociated = i.IsHealthcareAssociated,
        ControlMeasures = i.ControlMeasures, IsReportable = i.IsReportable,
    };
}
