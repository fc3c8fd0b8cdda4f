using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class PatientTimelineService : IPatientTimelineService
{
    private readonly IRepository<PatientTimelineEvent> _repository;

    public PatientTimelineService(IRepository<PatientTimelineEvent> repository)
    {
        _repository = repository;
    }

    public async Task<OperationResult<IEnumerable<PatientTimelineEntryDto>>> GetTimelineAsync(
        Guid patientId,
        DateTime? from = null,
        DateTime? to = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var query = _repository.Query().Where(e => e.PatientId == patientId);

            // Either bound may be omitted and both are inclusive. `from` is compared as given,
            // while `to` first goes through DateRanges.EndOfDay.
            if (from.HasValue)
                query = query.Where(e => e.EventDate >= from.Value);

            if (to.HasValue)
                query = query.Where(e => e.EventDate <= DateRanges.EndOfDay(to.Value));

            // Newest events come first.
            var events = await query.OrderByDescending(e => e.EventDate).ToListAsync(cancellationToken);

            return OperationResult<IEnumerable<PatientTimelineEntryDto>>.Success(events.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<PatientTimelineEntryDto>>.Failure(ex.Message);
        }
    }

    public Task<OperationResult> RebuildTimelineAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(OperationResult.Success());
    }

    /// <summary>
    /// The event type is sent as its enum name. The source entity id and type pass through
    /// unchanged.
    /// </summary>
    private static PatientTimelineEntryDto MapToDto(PatientTimelineEvent e) => new()
    {
        Date = e.EventDate,
        EventType = e.EventType.ToString(),
        Title = e.Title,
        Description = e.Description,
        EntityId = e.SourceEntityId,
        EntityType = e.SourceEntityType
    };
}
