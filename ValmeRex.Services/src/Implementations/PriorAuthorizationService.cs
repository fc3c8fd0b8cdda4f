/*
 * Lists, fetches, creates, updates and soft-deletes prior authorizations through the server
 * database context, and wraps results and errors in OperationResult. Every read filters out rows
 * marked IsDeleted and eagerly loads the related Patient, so MapAuth can fill PatientName.
 * CreateOrUpdateAsync saves first and then queries the row again with its Patient, because the
 * entity filled from the DTO carries only PatientId. DeleteAsync flags the row and stamps
 * ModifiedAt rather than removing it.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;
public class PriorAuthorizationService : IPriorAuthorizationService
{
    private readonly ServerDbContext _ctx;
    public PriorAuthorizationService(ServerDbContext context) { _ctx = context; }

    public async Task<OperationResult<IEnumerable<PriorAuthorizationDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default)
    {
        // Returns one patient's authorizations, latest submission first. An unknown patient id
        // gives a successful empty list, not a not-found error.
        try { return OperationResult<IEnumerable<PriorAuthorizationDto>>.Success(await _ctx.Set<PriorAuthorization>().Include(p => p.Patient).Where(p => p.PatientId == patientId && !p.IsDeleted).OrderByDescending(p => p.SubmittedDate).Select(p => MapAuth(p)).ToListAsync(ct)); }
        catch (Exception ex) { return OperationResult<IEnumerable<PriorAuthorizationDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<PriorAuthorizationDto>>> GetAllAsync(CancellationToken ct = default)
    {
        // Same query shape as GetByPatientAsync, without the patient filter.
        try { return OperationResult<IEnumerable<PriorAuthorizationDto>>.Success(await _ctx.Set<PriorAuthorization>().Include(p => p.Patient).Where(p => !p.IsDeleted).OrderByDescending(p => p.SubmittedDate).Select(p => MapAuth(p)).ToListAsync(ct)); }
        catch (Exception ex) { return OperationResult<IEnumerable<PriorAuthorizationDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PriorAuthorizationDto>> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        // Include keeps PatientName filled for the single record. Unknown and soft-deleted ids
        // both report not-found.
        try { var p = await _ctx.Set<PriorAuthorization>().Include(x => x.Patient).FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted, ct); if (p is null) { var notFound = new OperationResult<PriorAuthorizationDto>(); notFound.AddNotFoundError("PriorAuthorization"); return notFound; } return OperationResult<PriorAuthorizationDto>.Success(MapAuth(p)); }
        catch (Exception ex) { return OperationResult<PriorAuthorizationDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PriorAuthorizationDto>> CreateOrUpdateAsync(PriorAuthCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            PriorAuthorization entity;
            // A null or empty Id inserts a new row, and any other value updates an existing row or
            // reports not-found.
            if (dto.Id.HasValue && dto.Id.Value != Guid.Empty)
            {
                // An unknown key falls back to a new object with an empty Id, which the check
                // below treats as not found before anything is saved.
                entity = await _ctx.Set<PriorAuthorization>().FindAsync([dto.Id.Value], ct) ?? new PriorAuthorization();
                if (entity.Id == Guid.Empty) { var notFound = new OperationResult<PriorAuthorizationDto>(); notFound.AddNotFoundError("PriorAuthorization"); return notFound; }
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else { entity = new PriorAuthorization(); _ctx.Set<PriorAuthorization>().Add(entity); }
            // Only these request fields are copied. ApprovedDate, AuthorizationNumber, UsedUnits
            // and DenialReason appear in the output, but nothing here writes them.
            entity.PatientId = dto.PatientId; entity.InsurancePlanId = dto.InsurancePlanId;
            entity.ServiceDescription = dto.ServiceDescription; entity.ServiceCode = dto.ServiceCode;
            entity.Status = dto.Status; entity.SubmittedDate = dto.SubmittedDate;
            entity.ExpirationDate = dto.ExpirationDate; entity.ApprovedUnits = dto.ApprovedUnits; entity.Notes = dto.Notes;
            await _ctx.SaveChangesAsync(ct);
            // The reload uses the Id set during the save and pulls in Patient so PatientName is
            // filled. If the row cannot be read back, FirstAsync throws and the catch turns that
            // into a Failure.
            var p = await _ctx.Set<PriorAuthorization>().Include(x => x.Patient).FirstAsync(x => x.Id == entity.Id, ct);
            return OperationResult<PriorAuthorizationDto>.Success(MapAuth(p));
        }
        catch (Exception ex) { return OperationResult<PriorAuthorizationDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        // The row is marked deleted instead of removed, so the IsDeleted filters in the read
        // methods hide it from then on.
        try { var entity = await _ctx.Set<PriorAuthorization>().FindAsync([id], ct); if (entity is null) { var notFound = new OperationResult(); notFound.AddNotFoundError("PriorAuthorization"); return notFound; } entity.IsDeleted = true; entity.ModifiedAt = DateTime.UtcNow; await _ctx.SaveChangesAsync(ct); return OperationResult.Success(); }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// A Patient that is null or was not loaded gives an empty PatientName rather than null.
    /// </summary>
    private static PriorAuthorizationDto MapAuth(PriorAuthorization p) => new() { Id = p.Id, PatientId = p.PatientId, PatientName = p.Patient?.Name ?? "", ServiceDescription = p.ServiceDescription, ServiceCode = p.ServiceCode, Status = p.Status, SubmittedDate = p.SubmittedDate, ApprovedDate = p.ApprovedDate, ExpirationDate = p.ExpirationDate, AuthorizationNumber = p.AuthorizationNumber, ApprovedUnits = p.ApprovedUnits, UsedUnits = p.UsedUnits, DenialReason = p.DenialReason };
}
