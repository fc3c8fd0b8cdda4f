/*
 * Manages patient referral records in ServerDbContext, and catches each exception into an
 * OperationResult Failure. Reads exclude soft-deleted rows and eager-load Patient so that
 * MapReferral can fill PatientName. List reads put the newest ReferralDate first.
 * CreateOrUpdateAsync upserts by the DTO's Id and then reloads the saved row with its Patient.
 * UpdateStatusAsync and DeleteAsync each change one existing row and stamp ModifiedAt.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class ReferralTrackingService : IReferralTrackingService
{
    private readonly ServerDbContext _ctx;
    public ReferralTrackingService(ServerDbContext context) { _ctx = context; }

    /// <summary>
    /// An unknown patientId, or a patient with no referrals, gives a successful empty list rather
    /// than a not-found error.
    /// </summary>
    public async Task<OperationResult<IEnumerable<ReferralRecordDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            var items = await _ctx.Set<ReferralRecord>()
                .Include(r => r.Patient)
                .Where(r => r.PatientId == patientId && !r.IsDeleted)
                .OrderByDescending(r => r.ReferralDate)
                .Select(r => MapReferral(r))
                .ToListAsync(ct);
            return OperationResult<IEnumerable<ReferralRecordDto>>.Success(items);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<ReferralRecordDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<ReferralRecordDto>>> GetAllAsync(CancellationToken ct = default)
    {
        try
        {
            var items = await _ctx.Set<ReferralRecord>()
                .Include(r => r.Patient)
                .Where(r => !r.IsDeleted)
                .OrderByDescending(r => r.ReferralDate)
                .Select(r => MapReferral(r))
                .ToListAsync(ct);
            return OperationResult<IEnumerable<ReferralRecordDto>>.Success(items);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<ReferralRecordDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ReferralRecordDto>> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // Include loads Patient here, so the mapped PatientName is the patient's Name and not
            // the empty fallback.
            var r = await _ctx.Set<ReferralRecord>().Include(r => r.Patient).FirstOrDefaultAsync(r => r.Id == id && !r.IsDeleted, ct);
            if (r is null) { var res = new OperationResult<ReferralRecordDto>(); res.AddNotFoundError("ReferralRecord"); return res; }
            return OperationResult<ReferralRecordDto>.Success(MapReferral(r));
        }
        catch (Exception ex) { return OperationResult<ReferralRecordDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ReferralRecordDto>> CreateOrUpdateAsync(ReferralRecordCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            ReferralRecord entity;
            // A null or Guid.Empty Id creates a new record, and any other Id updates that record.
            if (dto.Id.HasValue && dto.Id != Guid.Empty)
            {
                // FindAsync does not apply the IsDeleted filter, so a soft-deleted referral can
                // still be updated. A missing row becomes an untracked new entity, which the next
                // line turns into a not-found result.
                entity = await _ctx.Set<ReferralRecord>().FindAsync(new object[] { dto.Id.Value }, ct) ?? new();
                if (entity.Id == Guid.Empty) { var r = new OperationResult<ReferralRecordDto>(); r.AddNotFoundError("ReferralRecord"); return r; }
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else { entity = new(); _ctx.Set<ReferralRecord>().Add(entity); }
            // Every editable field is overwritten from the DTO, so a value left at its default in
            // the DTO replaces the stored one.
            entity.PatientId = dto.PatientId; entity.Direction = dto.Direction; entity.Status = dto.Status;
            entity.ReferredToProvider = dto.ReferredToProvider; entity.ReferredToSpecialty = dto.ReferredToSpecialty;
            entity.ReferredFromProvider = dto.ReferredFromProvider; entity.Reason = dto.Reason; entity.ClinicalNotes = dto.ClinicalNotes;
            entity.ReferralDate = dto.ReferralDate; entity.AppointmentDate = dto.AppointmentDate; entity.IsUrgent = dto.IsUrgent;
            entity.InsuranceAuthNumber = dto.InsuranceAuthNumber;
            await _ctx.SaveChangesAsync(ct);
            // The saved row is queried again with Include so that Patient is loaded for
            // PatientName. If the row cannot be found, FirstAsync throws, and the catch turns that
            // into a Failure.
            return OperationResult<ReferralRecordDto>.Success(MapReferral(await _ctx.Set<ReferralRecord>().Include(r => r.Patient).FirstAsync(r => r.Id == entity.Id, ct)));
        }
        catch (Exception ex) { return OperationResult<ReferralRecordDto>.Failure(ex.Message); }
    }

    /// <summary>
    /// Sets only Status and ModifiedAt. No rule limits which status may follow which, and because
    /// FindAsync skips the IsDeleted filter, a soft-deleted referral can still have its status
    /// changed.
    /// </summary>
    public async Task<OperationResult> UpdateStatusAsync(Guid id, ReferralStatus status, CancellationToken ct = default)
    {
        try
        {
            var r = await _ctx.Set<ReferralRecord>().FindAsync(new object[] { id }, ct);
            if (r is null) { var res = new OperationResult(); res.AddNotFoundError("ReferralRecord"); return res; }
            r.Status = status; r.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct); return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // The delete is soft: the row remains, and only the !IsDeleted filters of the read
            // methods hide it.
            var r = await _ctx.Set<ReferralRecord>().FindAsync(new object[] { id }, ct);
            if (r is null) { var res = new OperationResult(); res.AddNotFoundError("ReferralRecord"); return res; }
            r.IsDeleted = true; r.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct); return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// ReferredFromProvider, ClinicalNotes and InsuranceAuthNumber are saved but not copied into
    /// the DTO. PatientName becomes an empty string whenever Patient is not loaded.
    /// </summary>
    private static ReferralRecordDto MapReferral(ReferralRecord r) => new()
    {
        Id = r.Id, PatientId = r.PatientId, PatientName = r.Patient?.Name ?? "",
        Direction = r.Direction, Status = r.Status, ReferredToProvider = r.ReferredToProvider,
        ReferredToSpecialty = r.ReferredToSpecialty, Reason = r.Reason,
        ReferralDate = r.ReferralDate, AppointmentDate = r.AppointmentDate, IsUrgent = r.IsUrgent
    };
}
