/*
 * Keeps the clinical alerts shown to staff for each patient, using one injected database context
 * for every read and write. New alerts start Active and then move to Acknowledged or Resolved, can
 * be hidden for a time by a snooze, and are soft-deleted by flagging rather than removed. Both
 * list queries skip flagged rows and turn each entity into a DTO through one shared mapper. Each
 * method catches any exception and returns it as a failed result, and a missing id becomes a
 * not-found result instead.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class ClinicalAlertService : ValmeRexalAlertService
{
    /// <summary>
    /// Every method reads and saves through this one context, so a change is only written to the
    /// database when that method calls SaveChangesAsync.
    /// </summary>
    private readonly ClinicDbContext _ctx;
    public ClinicalAlertService(ClinicDbContext context) { _ctx = context; }

    public async Task<OperationResult<IEnumerable<ClinicalAlertDto>>> GetActiveAlertsAsync(CancellationToken ct = default)
    {
        try
        {
            // An alert counts as active only while its status is Active, it is not flagged
            // deleted, and any snooze has run out. Snoozing until 10:00 hides it until the query
            // runs at or after 10:00 UTC. Results come lowest Priority value first, with earlier
            // DueDate breaking ties.
            var items = await _ctx.Set<ClinicalAlert>().Include(a => a.Patient)
                .Where(a => a.Status == ClinicalAlertStatus.Active && !a.IsDeleted &&
                    (a.SnoozedUntil == null || a.SnoozedUntil <= DateTime.UtcNow))
                .OrderBy(a => a.Priority).ThenBy(a => a.DueDate)
                .Select(a => MapAlert(a)).ToListAsync(ct);
            return OperationResult<IEnumerable<ClinicalAlertDto>>.Success(items);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<ClinicalAlertDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<IEnumerable<ClinicalAlertDto>>> GetByPatientAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // Unlike the active list, this one returns every status for the patient, newest first,
            // and ignores SnoozedUntil.
            var items = await _ctx.Set<ClinicalAlert>().Include(a => a.Patient)
                .Where(a => a.PatientId == patientId && !a.IsDeleted)
                .OrderByDescending(a => a.CreatedAt)
                .Select(a => MapAlert(a)).ToListAsync(ct);
            return OperationResult<IEnumerable<ClinicalAlertDto>>.Success(items);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<ClinicalAlertDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<ClinicalAlertDto>> CreateAsync(ClinicalAlertCreateDto dto, CancellationToken ct = default)
    {
        try
        {
            // Status is always forced to Active here, whatever the caller wants. Acknowledged and
            // resolved dates stay unset until the matching methods run.
            var entity = new ClinicalAlert
            {
                PatientId = dto.PatientId,
                ExaminationId = dto.ExaminationId,
                AlertType = dto.AlertType,
                Priority = dto.Priority,
                Status = ClinicalAlertStatus.Active,
                Title = dto.Title,
                Description = dto.Description,
                DueDate = dto.DueDate,
                Notes = dto.Notes
            };
            _ctx.Set<ClinicalAlert>().Add(entity);
            await _ctx.SaveChangesAsync(ct);
            // Reads the saved row back with its Patient loaded so the DTO's PatientName is filled.
            // FirstAsync throws if the row is missing, and that surfaces as a failed result.
            var created = await _ctx.Set<ClinicalAlert>().Include(a => a.Patient).FirstAsync(a => a.Id == entity.Id, ct);
            return OperationResult<ClinicalAlertDto>.Success(MapAlert(created));
        }
        catch (Exception ex) { return OperationResult<ClinicalAlertDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> AcknowledgeAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var e = await _ctx.Set<ClinicalAlert>().FindAsync([id], ct);
            // A missing id returns a not-found error rather than a general failure, so callers can
            // tell the two cases apart. The same pattern recurs in the methods below.
            if (e is null) { var notFound = new OperationResult(); notFound.AddNotFoundError("ClinicalAlert"); return notFound; }
            // Acknowledging leaves SnoozedUntil alone. Because the status is no longer Active, the
            // alert drops out of GetActiveAlertsAsync either way.
            e.Status = ClinicalAlertStatus.Acknowledged;
            e.AcknowledgedDate = DateTime.UtcNow;
            e.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult> ResolveAsync(Guid id, string? notes, CancellationToken ct = default)
    {
        try
        {
            var e = await _ctx.Set<ClinicalAlert>().FindAsync([id], ct);
            if (e is null) { var notFound = new OperationResult(); notFound.AddNotFoundError("ClinicalAlert"); return notFound; }
            e.Status = ClinicalAlertStatus.Resolved;
            e.ResolvedDate = DateTime.UtcNow;
            // A null note keeps the existing Notes text, so resolving without a note does not wipe
            // earlier notes.
            e.Notes = notes ?? e.Notes;
            e.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult> SnoozeAsync(Guid id, DateTime snoozeUntil, CancellationToken ct = default)
    {
        try
        {
            var e = await _ctx.Set<ClinicalAlert>().FindAsync([id], ct);
            if (e is null) { var notFound = new OperationResult(); notFound.AddNotFoundError("ClinicalAlert"); return notFound; }
            // Status is not checked or changed, so any alert can be given a snooze time. The time
            // only has an effect through the active-alert filter.
            e.SnoozedUntil = snoozeUntil;
            e.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var e = await _ctx.Set<ClinicalAlert>().FindAsync([id], ct);
            if (e is null) { var notFound = new OperationResult(); notFound.AddNotFoundError("ClinicalAlert"); return notFound; }
            // Soft delete: the row stays in the table, and both list queries filter it out through
            // IsDeleted.
            e.IsDeleted = true;
            e.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Status goes out as the enum's name. A Patient that is not loaded gives an empty PatientName
    /// rather than a null.
    /// </summary>
    private static ClinicalAlertDto MapAlert(ClinicalAlert a) => new()
    {
        Id = a.Id,
        PatientId = a.PatientId,
        PatientName = a.Patient?.Name ?? "",
        AlertType = a.AlertType,
        Priority = a.Priority,
        Status = a.Status.ToString(),
        Title = a.Title,
        Description = a.Description,
        DueDate = a.DueDate,
        AcknowledgedDate = a.AcknowledgedDate,
        ResolvedDate = a.ResolvedDate,
        Notes = a.Notes
    };
}
