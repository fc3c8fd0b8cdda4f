/*
 * Reads, creates, updates and deletes adverse events through one injected repository, and converts
 * every stored event to a DTO through the shared MapToDto helper. Each public method wraps its
 * work in a try block and reports the outcome as an OperationResult. The two reads and an update
 * that finds no event report not-found errors instead of plain failures.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

/// <summary>
/// Adverse events are returned as DTOs. Any exception becomes a failed result carrying its message
/// instead of being thrown.
/// </summary>
public class AdverseEventService : IAdverseEventService
{
    /// <summary>
    /// The only data source, shared by every method; the service holds no other state.
    /// </summary>
    private readonly IRepository<AdverseEvent> _repository;

    public AdverseEventService(IRepository<AdverseEvent> repository) => _repository = repository;

    /// <summary>
    /// Passing Guid.Empty as patientId disables the patient filter, so the call returns every
    /// patient's events, newest first.
    /// </summary>
    public async Task<OperationResult<IEnumerable<AdverseEventDto>>> GetPatientAdverseEventsAsync(Guid patientId, CancellationToken ct = default)
    {
        try
        {
            // Newest events come first. A patient with no events gets an empty, successful list.
            var events = await _repository.Query()
                .Include(e => e.Patient)
                .Include(e => e.RecordedByEmployee)
                .Include(e => e.SuspectEntities)
                .Where(e => patientId == Guid.Empty || e.PatientId == patientId)
                .OrderByDescending(e => e.EventDate)
                .ToListAsync(ct);

            // Select is lazy: each DTO is built when the caller enumerates the result, after this
            // method has returned, and again on every enumeration. The events list is already
            // loaded, so enumerating does not query the database again.
            return OperationResult<IEnumerable<AdverseEventDto>>.Success(
                events.Select(MapToDto));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<AdverseEventDto>>.Failure(ex.Message); }
    }

    public async Task<OperationResult<AdverseEventDto>> GetAdverseEventByIdAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // The three Includes load what MapToDto reads, so names and suspect entities are
            // filled in. FirstOrDefaultAsync yields null when no event has this id.
            var e = await _repository.Query()
                .Include(x => x.Patient).Include(x => x.RecordedByEmployee)
                .Include(x => x.SuspectEntities)
                .FirstOrDefaultAsync(x => x.Id == id, ct);

            // A missing event gives a not-found error rather than a plain failure.
            if (e == null)
            {
                // The result is built empty and then marked with a not-found error for
                // "AdverseEvent", instead of being made through Failure.
                var notFound = new OperationResult<AdverseEventDto>();
                notFound.AddNotFoundError("AdverseEvent");
                return notFound;
            }
            return OperationResult<AdverseEventDto>.Success(MapToDto(e));
        }
        catch (Exception ex) { return OperationResult<AdverseEventDto>.Failure(ex.Message); }
    }

    /// <summary>
    /// DTO fields such as Id, PatientName, RecordedByName and SuspectEntities are ignored, so
    /// suspect entities cannot be added through this call.
    /// </summary>
    public async Task<OperationResult<AdverseEventDto>> CreateAdverseEventAsync(AdverseEventDto dto, CancellationToken ct = default)
    {
        try
        {
            // An unset EventDate and a null DetectedDate both default to the current UTC time.
            // Null text fields become empty strings.
            var entity = new AdverseEvent
            {
                PatientId = dto.PatientId,
                RecordedByEmployeeId = dto.RecordedByEmployeeId,
                EventType = dto.EventType ?? string.Empty,
                Category = dto.Category,
                Severity = dto.Severity,
                EventDate = dto.EventDate == default ? DateTime.UtcNow : dto.EventDate,
                DetectedDate = dto.DetectedDate ?? DateTime.UtcNow,
                Description = dto.Description ?? string.Empty,
                Outcome = dto.Outcome,
                ActionTaken = dto.ActionTaken,
                IsSerious = dto.IsSerious,
                SeriousnessReason = dto.SeriousnessReason,
                Notes = dto.Notes
            };
            // The returned DTO is mapped from the entity that AddAsync returns, and no Includes
            // are requested here.
            return OperationResult<AdverseEventDto>.Success(MapToDto(await _repository.AddAsync(entity, ct)));
        }
        catch (Exception ex) { return OperationResult<AdverseEventDto>.Failure(ex.Message); }
    }

    public async Task<OperationResult<AdverseEventDto>> UpdateAdverseEventAsync(Guid id, AdverseEventDto dto, CancellationToken ct = default)
    {
        try
        {
            // This lookup requests no Includes, unlike the reads, so the DTO returned below has
            // only what GetByIdAsync loads.
            var entity = await _repository.GetByIdAsync(id, ct);
            if (entity == null)
            {
                var notFound = new OperationResult<AdverseEventDto>();
                notFound.AddNotFoundError("AdverseEvent");
                return notFound;
            }

            // The patient, recorder, dates and suspect entities are never changed by an update.
            entity.EventType = dto.EventType ?? string.Empty;
            entity.Category = dto.Category;
            entity.Severity = dto.Severity;
            entity.Description = dto.Description ?? string.Empty;
            entity.Outcome = dto.Outcome;
            entity.ActionTaken = dto.ActionTaken;
            entity.IsSerious = dto.IsSerious;
            entity.SeriousnessReason = dto.SeriousnessReason;
            entity.Notes = dto.Notes;
            // ModifiedAt is set only here, in UTC; the create path does not assign it.
            entity.ModifiedAt = DateTime.UtcNow;

            await _repository.UpdateAsync(entity, ct);
            // The DTO is mapped from the entity as it stands in memory after UpdateAsync, without
            // reading the event back.
            return OperationResult<AdverseEventDto>.Success(MapToDto(entity));
        }
        catch (Exception ex) { return OperationResult<AdverseEventDto>.Failure(ex.Message); }
    }

    /// <summary>
    /// No existence check is made first, so an id with no matching event is reported as not found
    /// only if DeleteAsync throws.
    /// </summary>
    public async Task<OperationResult> DeleteAdverseEventAsync(Guid id, CancellationToken ct = default)
    {
        // This reports success whenever DeleteAsync does not throw.
        try { await _repository.DeleteAsync(id, ct); return OperationResult.Success(); }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    /// <summary>
    /// Navigations that are not loaded map to null names, and missing suspect entities map to an
    /// empty list.
    /// </summary>
    private static AdverseEventDto MapToDto(AdverseEvent e) => new()
    {
        Id = e.Id,
        PatientId = e.PatientId,
        PatientName = e.Patient?.Name,
        RecordedByEmployeeId = e.RecordedByEmployeeId,
        RecordedByName = e.RecordedByEmployee?.Name,
        EventType = e.EventType,
        Category = e.Category,
        Severity = e.Severity,
        EventDate = e.EventDate,
        DetectedDate = e.DetectedDate,
        Description = e.Description,
        Outcome = e.Outcome,
        ActionTaken = e.ActionTaken,
        IsSerious = e.IsSerious,
        SeriousnessReason = e.SeriousnessReason,
        Notes = e.Notes,
        SuspectEntities = e.SuspectEntities?.Select(s => new AdverseEventSuspectEntityDto
        {
            Id = s.Id,
            AdverseEventId = s.AdverseEventId,
            EntityType = s.EntityType,
            EntityName = s.EntityName,
            Causality = s.Causality,
            EntityReferenceId = s.EntityReferenceId,
            Notes = s.Notes
        }).ToList() ?? []
    };
}
