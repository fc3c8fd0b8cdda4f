/*
 * Records access entries that tie a user to a patient with a reason and justification, lists them,
 * and marks them revoked or reviewed, all through BreakGlassAccess rows in the shared
 * ServerDbContext. Each public method wraps its database work in a try block and returns an
 * OperationResult, turning any exception into a failure holding the exception message instead of
 * throwing. Creation saves first and then reads the row back with its Patient so MapBreakGlass can
 * fill the patient name; revoke and review load by key, change fields in place and save.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class BreakGlassService : IBreakGlassService
{
    private readonly ServerDbContext _ctx;
    public BreakGlassService(ServerDbContext context) { _ctx = context; }

    /// <summary>
    /// Soft-deleted entries are always excluded, and each date bound is applied only when given, so
    /// passing neither returns every live entry, newest access first.
    /// </summary>
    public async Task<OperationResult<IEnumerable<BreakGlassAccessDto>>> GetAccessLogsAsync(DateTime? from, DateTime? to, CancellationToken ct = default)
    {
        try
        {
            var query = _ctx.Set<BreakGlassAccess>()
                .Include(b => b.Patient)
                .Where(b => !b.IsDeleted);
            if (from.HasValue) query = query.Where(b => b.AccessTime >= from.Value);
            // The upper bound goes through DateRanges.EndOfDay before the inclusive comparison,
            // while the lower bound is compared as given.
            if (to.HasValue) query = query.Where(b => b.AccessTime <= DateRanges.EndOfDay(to.Value));
            var logs = await query
                .OrderByDescending(b => b.AccessTime)
                .Select(b => MapBreakGlass(b))
                .ToListAsync(ct);
            return OperationResult<IEnumerable<BreakGlassAccessDto>>.Success(logs);
        }
        catch (Exception ex) { return OperationResult<IEnumerable<BreakGlassAccessDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<BreakGlassAccessDto>> RequestAccessAsync(BreakGlassCreateDto dto, Guid? userId = null, CancellationToken ct = default)
    {
        try
        {
            // A missing userId is stored as Guid.Empty rather than rejected, and AccessTime is
            // stamped here in UTC, not taken from the caller.
            var entity = new BreakGlassAccess
            {
                PatientId = dto.PatientId,
                UserId = userId ?? Guid.Empty,
                Reason = dto.Reason,
                Justification = dto.Justification,
                AccessTime = DateTime.UtcNow
            };
            _ctx.Set<BreakGlassAccess>().Add(entity);
            await _ctx.SaveChangesAsync(ct);
            // Reading the saved row back with Include is what fills PatientName; if the row cannot
            // be found, FirstAsync throws and the catch turns that into a failure.
            return OperationResult<BreakGlassAccessDto>.Success(MapBreakGlass(
                await _ctx.Set<BreakGlassAccess>().Include(b => b.Patient).FirstAsync(b => b.Id == entity.Id, ct)));
        }
        catch (Exception ex) { return OperationResult<BreakGlassAccessDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> RevokeAccessAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            var access = await _ctx.Set<BreakGlassAccess>().FindAsync([id], ct);
            // An unknown id returns a not-found error instead of an exception.
            if (access is null) { var fail = new OperationResult(); fail.AddNotFoundError("BreakGlassAccess"); return fail; }
            // Nothing checks for an earlier revocation, so calling this again moves RevokedTime to
            // the latest call.
            access.RevokedTime = DateTime.UtcNow;
            access.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult> ReviewAccessAsync(Guid id, string? reviewNotes, CancellationToken ct = default)
    {
        try
        {
            var access = await _ctx.Set<BreakGlassAccess>().FindAsync([id], ct);
            if (access is null) { var fail = new OperationResult(); fail.AddNotFoundError("BreakGlassAccess"); return fail; }
            access.IsReviewed = true;
            access.ReviewedDate = DateTime.UtcNow;
            // A null reviewNotes overwrites any notes already stored.
            access.ReviewNotes = reviewNotes;
            access.ModifiedAt = DateTime.UtcNow;
            await _ctx.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// PatientName becomes an empty string when Patient was not loaded, so callers never see null
    /// there.
    /// </summary>
    private static BreakGlassAccessDto MapBreakGlass(BreakGlassAccess b) => new()
    {
        Id = b.Id,
        UserId = b.UserId,
        PatientId = b.PatientId,
        PatientName = b.Patient?.Name ?? "",
        Reason = b.Reason,
        Justification = b.Justification,
        AccessTime = b.AccessTime,
        RevokedTime = b.RevokedTime,
        IsReviewed = b.IsReviewed,
        ReviewNotes = b.ReviewNotes
    };
}
