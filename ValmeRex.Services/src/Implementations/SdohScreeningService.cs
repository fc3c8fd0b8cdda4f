/*
 * Keeps per-patient SdohScreening records in ClinicDbContext and wraps every result or caught
 * exception in an OperationResult. Reads skip soft-deleted rows and include Patient, so MapSdoh
 * can set PatientName. Per-patient lists come newest ScreeningDate first. CreateOrUpdateAsync
 * upserts by the DTO's Id and reloads the saved row, and DeleteAsync only flags IsDeleted.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class SdohScreeningService : ISdohScreeningService
{
    private readonly ClinicDbContext _ctx;
    public SdohScreeningService(ClinicDbContext context) { _ctx = context; }

    /// <summary>
    /// A patient with no screenings gives a successful empty list.
    /// </summary>
    public async Task<OperationResult<IEnumerable<SdohScreeningDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            var items = await _ctx.Set<SdohScreening>()
                .Include(s => s.Patient)
                .Where(s => s.PatientId == patientId && !s.IsDeleted)
                .OrderByDescending(s => s.ScreeningDate)
                .Select(s => MapSdoh(s))
                .ToListAsync(ct);
            return OperationResult<IEnumerable<SdohScreeningDto>>.Success(items);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<SdohScreeningDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<SdohScreeningDto>> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // Soft-deleted or unknown ids both give the same not-found result.
            var s = await _ctx.Set<SdohScreening>().Include(s => s.Patient).FirstOrDefaultAsync(s => s.Id == id && !s.IsDeleted, ct);
            if (s is null) { var r = new OperationResult<SdohScreeningDto>(); r.AddNotFoundError("SdohScreening"); return r; }
            return OperationResult<SdohScreeningDto>.Success(MapSdoh(s));
        }
        catch (Exception ex) { return OperationResult<SdohScreeningDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<SdohScreeningDto>> CreateOrUpdateAsync(SdohScreeningCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            SdohScreening entity;
            // A null or empty Id inserts a new screening, and any other Id updates that record.
            if (dto.Id.HasValue && dto.Id != Guid.Empty)
            {
                // The key lookup ignores IsDeleted, so soft-deleted screenings remain editable. A
                // missing row yields an untracked new entity, which the next line reports as not
                // found.
                entity = await _ctx.Set<SdohScreening>().FindAsync(new object[] { dto.Id.Value }, ct) ?? new();
                if (entity.Id == Guid.Empty) { var r = new OperationResult<SdohScreeningDto>(); r.AddNotFoundError("SdohScreening"); return r; }
                // ModifiedAt is stamped only on update, not on insert.
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else { entity = new(); _ctx.Set<SdohScreening>().Add(entity); }
            entity.PatientId = dto.PatientId; entity.ScreeningDate = dto.ScreeningDate; entity.Domain = dto.Domain;
            entity.RiskLevel = dto.RiskLevel; entity.Question = dto.Question; entity.Response = dto.Response;
            entity.InterventionNotes = dto.InterventionNotes; entity.ReferralMade = dto.ReferralMade; entity.IsResolved = dto.IsResolved;
            await _ctx.SaveChangesAsync(ct);
            // Re-querying with Include loads Patient for the returned PatientName. FirstAsync
            // throws if the row is absent, and the catch turns that into a Failure.
            return OperationResult<SdohScreeningDto>.Success(MapSdoh(await _ctx.Set<SdohScreening>().Include(s => s.Patient).FirstAsync(s => s.Id == entity.Id, ct)));
        }
        catch (Exception ex) { return OperationResult<SdohScreeningDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // Repeating the delete on an already deleted id succeeds again and refreshes
            // ModifiedAt.
            var e = await _ctx.Set<SdohScreening>().FindAsync(new object[] { id }, ct);
            if (e is null) { var r = new OperationResult(); r.AddNotFoundError("SdohScreening"); return r; }
            e.IsDeleted = true; e.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct); return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Question and ReferralMade are stored but not returned in the DTO. PatientName falls back to
    /// an empty string when Patient is null.
    /// </summary>
    private static SdohScreeningDto MapSdoh(SdohScreening s) => new()
    {
        Id = s.Id, PatientId = s.PatientId, PatientName = s.Patient?.Name ?? "",
        ScreeningDate = s.ScreeningDate, Domain = s.Domain, RiskLevel = s.RiskLevel,
        Response = s.Response, InterventionNotes = s.InterventionNotes, IsResolved = s.IsResolved
    };
}
