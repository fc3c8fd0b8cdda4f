/*
 * Manages refill requests against electronic prescriptions and the per-medication rules that can
 * approve them automatically. Reads leave out soft-deleted rows and list the newest requests
 * first; writes load or create an entity, set its fields, save, and report through
 * OperationResult, with any exception turned into a failure holding its message.
 * RequestRefillAsync links the two halves: it numbers the new refill from the existing count,
 * looks up a rule by the prescription's medication name, and picks Requested or auto-Approved
 * before saving. Approve and deny act on a single refill found by key, and one method both creates
 * and updates rules depending on whether an Id is supplied.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class PrescriptionRefillService : IPrescriptionRefillService
{
    private readonly ServerDbContext _ctx;
    public PrescriptionRefillService(ServerDbContext context) { _ctx = context; }

    /// <summary>
    /// Refills of every status are returned, denied ones included; the two Include calls let
    /// MapRefill fill the patient and medication names.
    /// </summary>
    public async Task<OperationResult<IEnumerable<PrescriptionRefillDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            var refills = await _ctx.Set<PrescriptionRefill>()
                .Include(r => r.EPrescription)
                .Include(r => r.Patient)
                .Where(r => r.PatientId == patientId && !r.IsDeleted)
                .OrderByDescending(r => r.RequestedDate)
                .Select(r => MapRefill(r))
                .ToListAsync(ct);
            return OperationResult<IEnumerable<PrescriptionRefillDto>>.Success(refills);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<PrescriptionRefillDto>>.Failure(ex.Message); }
    }

    /// <summary>
    /// Same query shape as GetByPatientAsync, filtered on the prescription instead of the patient.
    /// </summary>
    public async Task<OperationResult<IEnumerable<PrescriptionRefillDto>>> GetByPrescriptionAsync(Guid prescriptionId, CancellationToken ct = default)
    {
        try
        {
            var refills = await _ctx.Set<PrescriptionRefill>()
                .Include(r => r.EPrescription)
                .Include(r => r.Patient)
                .Where(r => r.EPrescriptionId == prescriptionId && !r.IsDeleted)
                .OrderByDescending(r => r.RequestedDate)
                .Select(r => MapRefill(r))
                .ToListAsync(ct);
            return OperationResult<IEnumerable<PrescriptionRefillDto>>.Success(refills);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<PrescriptionRefillDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<PrescriptionRefillDto>> RequestRefillAsync(PrescriptionRefillCreateDto dto, CancellationToken ct = default)
    {
        try
        {
            // A soft-deleted prescription counts as not found, so no refill can be requested
            // against it.
            var rx = await _ctx.Set<EPrescription>().FirstOrDefaultAsync(e => e.Id == dto.EPrescriptionId && !e.IsDeleted, ct);
            if (rx is null) { var fail = new OperationResult<PrescriptionRefillDto>(); fail.AddNotFoundError("EPrescription"); return fail; }

            // The count covers live refills of every status, denied ones included, and drives both
            // the refill number and the MaxRefills check; with two refills on record the new one
            // becomes refill 3.
            var count = await _ctx.Set<PrescriptionRefill>().CountAsync(r => r.EPrescriptionId == dto.EPrescriptionId && !r.IsDeleted, ct);
            var entity = new PrescriptionRefill
            {
                EPrescriptionId = dto.EPrescriptionId,
                PatientId = dto.PatientId,
                RefillNumber = count + 1,
                RequestedDate = DateTime.UtcNow,
                Status = RefillStatus.Requested,
                Notes = dto.Notes
            };

            // Evaluate refill rule for auto-approval
            var rule = await _ctx.Set<RefillRule>().FirstOrDefaultAsync(r => r.MedicationName == rx.MedicationName && r.IsActive && !r.IsDeleted, ct);
            // Denied requests are skipped here, so a denial does not restart the waiting period,
            // although it still counts toward MaxRefills. Example: MinDaysBetweenRefills 30 and a
            // last non-denied request 29.5 days ago gives TotalDays 29.5, below 30, so the refill
            // stays Requested.
            var lastRequested = await _ctx.Set<PrescriptionRefill>()
                .Where(r => r.EPrescriptionId == dto.EPrescriptionId && !r.IsDeleted && r.Status != RefillStatus.Denied)
                .OrderByDescending(r => r.RequestedDate)
                .Select(r => (DateTime?)r.RequestedDate)
                .FirstOrDefaultAsync(ct);
            // Auto-approval needs an active, non-deleted rule whose medication name equals the
            // prescription's, with AllowAutoApproval set, RequiresReview clear, fewer existing
            // refills than MaxRefills, and at least MinDaysBetweenRefills since the last
            // non-denied request. Otherwise the request stays Pending. MaxRefills of 0 never
            // auto-approves, and if several rules match, only the first one found is used.
            if (rule is not null && rule.AllowAutoApproval && !rule.RequiresReview && count < rule.MaxRefills
                && (lastRequested is null || (DateTime.UtcNow - lastRequested.Value).TotalDays >= rule.MinDaysBetweenRefills))
            {
                // Auto-approval sets the approval date and the auto flag together, in the same way
                // ApproveRefillAsync does for a manual approval.
                entity.Status = RefillStatus.Approved;
                entity.ApprovedDate = DateTime.UtcNow;
                entity.IsAutoApproved = true;
            }

            _ctx.Set<PrescriptionRefill>().Add(entity);
            await _ctx.SaveChangesAsync(ct);
            // The saved row is read again with both navigations so the returned DTO has names; a
            // missing row makes FirstAsync throw, which ends in the catch.
            return OperationResult<PrescriptionRefillDto>.Success(MapRefill(
                await _ctx.Set<PrescriptionRefill>().Include(r => r.EPrescription).Include(r => r.Patient).FirstAsync(r => r.Id == entity.Id, ct)));
        }
        catch (Exception ex) { return OperationResult<PrescriptionRefillDto>.Failure(ex.Message); }
    }

    /// <summary>
    /// The refill is set to Approved whatever its current status, so a denied refill can be
    /// approved later; its DenialReason is left as it was.
    /// </summary>
    public async Task<OperationResult> ApproveRefillAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var refill = await _ctx.Set<PrescriptionRefill>().FindAsync([id], ct);
            if (refill is null) { var fail = new OperationResult(); fail.AddNotFoundError("PrescriptionRefill"); return fail; }
            refill.Status = RefillStatus.Approved;
            refill.ApprovedDate = DateTime.UtcNow;
            refill.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Denial leaves ApprovedDate untouched, so a refill that was approved earlier keeps that date
    /// alongside its Denied status.
    /// </summary>
    public async Task<OperationResult> DenyRefillAsync(Guid id, string reason, CancellationToken ct = default)
    {
        try
        {
            var refill = await _ctx.Set<PrescriptionRefill>().FindAsync([id], ct);
            if (refill is null) { var fail = new OperationResult(); fail.AddNotFoundError("PrescriptionRefill"); return fail; }
            refill.Status = RefillStatus.Denied;
            refill.DenialReason = reason;
            refill.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Inactive rules are listed too, so callers can see and switch them back on; only soft-deleted
    /// rules are left out. The list is sorted by medication name.
    /// </summary>
    public async Task<OperationResult<IEnumerable<RefillRuleDto>>> GetRefillRulesAsync(CancellationToken ct = default)
    {
        try
        {
            var rules = await _ctx.Set<RefillRule>()
                .Where(r => !r.IsDeleted)
                .OrderBy(r => r.MedicationName)
                .Select(r => new RefillRuleDto
                {
                    Id = r.Id,
                    MedicationName = r.MedicationName,
                    MaxRefills = r.MaxRefills,
                    MinDaysBetweenRefills = r.MinDaysBetweenRefills,
                    AllowAutoApproval = r.AllowAutoApproval,
                    RequiresReview = r.RequiresReview,
                    IsActive = r.IsActive
                })
                .ToListAsync(ct);
            return OperationResult<IEnumerable<RefillRuleDto>>.Success(rules);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<RefillRuleDto>>.Failure(ex.Message); }
    }

    /// <summary>
    /// An Id that matches no rule throws, and the catch turns that into a generic failure with the
    /// message rather than a not-found error.
    /// </summary>
    public async Task<OperationResult<RefillRuleDto>> CreateOrUpdateRefillRuleAsync(RefillRuleCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            RefillRule entity;
            if (dto.Id.HasValue)
            {
                entity = await _ctx.Set<RefillRule>().FindAsync([dto.Id.Value], ct) ?? throw new InvalidOperationException("RefillRule not found");
                // ModifiedAt is set only on updates; new rules are added to the context so the
                // shared field assignments below apply to both cases.
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else
            {
                entity = new RefillRule();
                _ctx.Set<RefillRule>().Add(entity);
            }
            entity.MedicationName = dto.MedicationName;
            entity.MaxRefills = dto.MaxRefills;
            entity.MinDaysBetweenRefills = dto.MinDaysBetweenRefills;
            entity.AllowAutoApproval = dto.AllowAutoApproval;
            entity.RequiresReview = dto.RequiresReview;
            entity.IsActive = dto.IsActive;
            // The returned Id is read after saving, so a new rule reports the key it received when
            // it was stored.
            await _ctx.SaveChangesAsync(ct);
            return OperationResult<RefillRuleDto>.Success(new RefillRuleDto
            {
                Id = entity.Id,
                MedicationName = entity.MedicationName,
                MaxRefills = entity.MaxRefills,
                MinDaysBetweenRefills = entity.MinDaysBetweenRefills,
                AllowAutoApproval = entity.AllowAutoApproval,
                RequiresReview = entity.RequiresReview,
                IsActive = entity.IsActive
            });
        }
        catch (Exception ex) { return OperationResult<RefillRuleDto>.Failure(ex.Message); }
    }

    /// <summary>
    /// Missing navigations map to empty strings for PatientName and MedicationName rather than
    /// null.
    /// </summary>
    private static PrescriptionRefillDto MapRefill(PrescriptionRefill r) => new()
    {
        Id = r.Id,
        EPrescriptionId = r.EPrescriptionId,
        PatientId = r.PatientId,
        PatientName = r.Patient?.Name ?? "",
        MedicationName = r.EPrescription?.MedicationName ?? "",
        RefillNumber = r.RefillNumber,
        RequestedDate = r.RequestedDate,
        ApprovedDate = r.ApprovedDate,
        DispensedDate = r.DispensedDate,
        Status = r.Status,
        DenialReason = r.DenialReason,
        Notes = r.Notes,
        IsAutoApproved = r.IsAutoApproved
    };
}
