/*
 * Reads, creates, updates and soft-deletes incident reports through the clinic database context,
 * and returns each outcome inside an OperationResult instead of throwing. Reads skip rows flagged
 * IsDeleted. DeleteAsync only sets that flag and ModifiedAt, so removed reports stay in the table.
 * CreateOrUpdateAsync decides between insert and update from the DTO's Id, copies the editable
 * fields onto one entity, saves once, and maps the result with MapIncident, the same mapper the
 * read methods use.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;
public class IncidentReportingService : IIncidentReportingService
{
    private readonly ClinicDbContext _ctx;
    public IncidentReportingService(ClinicDbContext context) { _ctx = context; }

    public async Task<OperationResult<IEnumerable<IncidentReportDto>>> GetAllAsync(CancellationToken ct = default)
    {
        // Newest incidents come first. Any exception, cancellation included, becomes a Failure
        // that carries only the exception message.
        try { return OperationResult<IEnumerable<IncidentReportDto>>.Success(await _ctx.Set<IncidentReport>().Where(i => !i.IsDeleted).OrderByDescending(i => i.IncidentDate).Select(i => MapIncident(i)).ToListAsync(ct)); }
        catch (Exception ex) { return OperationResult<IEnumerable<IncidentReportDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<IncidentReportDto>> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        // An unknown id and a soft-deleted row both give the same not-found result.
        try { var i = await _ctx.Set<IncidentReport>().FirstOrDefaultAsync(x => x.Id == id && !x.IsDeleted, ct); if (i is null) { var notFound = new OperationResult<IncidentReportDto>(); notFound.AddNotFoundError("IncidentReport"); return notFound; } return OperationResult<IncidentReportDto>.Success(MapIncident(i)); }
        catch (Exception ex) { return OperationResult<IncidentReportDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<IncidentReportDto>> CreateOrUpdateAsync(IncidentReportCreateUpdateDto dto, CancellationToken ct = default)
    {
        try
        {
            IncidentReport entity;
            // A null or empty Guid Id means insert, and any other value must match an existing
            // row.
            if (dto.Id.HasValue && dto.Id.Value != Guid.Empty)
            {
                // FindAsync returns null for an unknown key. The fallback new entity then has an
                // empty Id, which the next check turns into a not-found result before anything is
                // saved.
                entity = await _ctx.Set<IncidentReport>().FindAsync([dto.Id.Value], ct) ?? new IncidentReport();
                if (entity.Id == Guid.Empty) { var notFound = new OperationResult<IncidentReportDto>(); notFound.AddNotFoundError("IncidentReport"); return notFound; }
                entity.ModifiedAt = DateTime.UtcNow;
            }
            else { entity = new IncidentReport { IncidentNumber = string.IsNullOrWhiteSpace(dto.IncidentNumber) ? $"INC-{DateTime.UtcNow:yyyyMMdd}-{Guid.NewGuid().ToString("N")[..6].ToUpper()}" : dto.IncidentNumber }; _ctx.Set<IncidentReport>().Add(entity); }
            // Insert and update share these assignments, so every listed field is overwritten from
            // the DTO on each save, null values included.
            entity.Title = dto.Title; entity.IncidentDate = dto.IncidentDate; entity.IncidentType = dto.IncidentType;
            entity.Location = dto.Location; entity.Severity = dto.Severity; entity.Status = dto.Status;
            entity.Description = dto.Description; entity.PatientId = dto.PatientId; entity.ReportedBy = dto.ReportedBy;
            entity.InvestigationNotes = dto.InvestigationNotes; entity.RootCause = dto.RootCause;
            entity.CorrectiveActions = dto.CorrectiveActions; entity.IsAnonymous = dto.IsAnonymous;
            // One save either inserts the newly added entity or writes the changes made to the
            // entity tracked by FindAsync.
            await _ctx.SaveChangesAsync(ct);
            return OperationResult<IncidentReportDto>.Success(MapIncident(entity));
        }
        catch (Exception ex) { return OperationResult<IncidentReportDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        try { var entity = await _ctx.Set<IncidentReport>().FindAsync([id], ct); if (entity is null) { var notFound = new OperationResult(); notFound.AddNotFoundError("IncidentReport"); return notFound; } entity.IsDeleted = true; entity.ModifiedAt = DateTime.UtcNow; await _ctx.SaveChangesAsync(ct); return OperationResult.Success(); }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// IncidentType is sent as its string name. InvestigationNotes and IsAnonymous are written on
    /// save but not copied here, while ResolvedDate and Notes are copied here but not set anywhere
    /// in this service.
    /// </summary>
    private static IncidentReportDto MapIncident(IncidentReport i) => new() { Id = i.Id, IncidentNumber = i.IncidentNumber, Title = i.Title, IncidentType = i.IncidentType.ToString(), IncidentDate = i.IncidentDate, Location = i.Location, Severity = i.Severity, Status = i.Status, Description = i.Description, PatientId = i.PatientId, ReportedBy = i.ReportedBy, RootCause = i.RootCause, CorrectiveActions = i.CorrectiveActions, ResolvedDate = i.ResolvedDate, Notes = i.Notes };
}
