/*
 * Builds and reads a patient's timeline of dated events. RebuildTimelineAsync queries six record
 * sets of the patient, skipping rows flagged deleted, and turns each row into an event through
 * Event. It then replaces the patient's stored events. GetTimelineAsync reads the stored events
 * back through the repository, filters them by date and maps them through MapToDto, so it shows
 * only what has been stored. Both methods turn exceptions into failure messages.
 */
using System.Globalization;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class PatientTimelineService : IPatientTimelineService
{
    /// <summary>
    /// The repository serves the filtered reads. The context is used directly by the rebuild, so
    /// that the removal and the additions go through one SaveChangesAsync.
    /// </summary>
    private readonly IRepository<PatientTimelineEvent> _repository;
    private readonly ClinicDbContext _ctx;

    public PatientTimelineService(IRepository<PatientTimelineEvent> repository, ClinicDbContext context)
    {
        _repository = repository;
        _ctx = context;
    }

    public async Task<OperationResult<IEnumerable<PatientTimelineEntryDto>>> GetTimelineAsync(
        Guid patientId,
        DateTime? from = null,
        DateTime? to = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // An unknown patient id is not an error here: it gives an empty, successful list.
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

    public async Task<OperationResult> RebuildTimelineAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            // One query per record set of the patient; the event type is a string key the page
            // localizes, the title and description carry the record's own data.
            var events = new List<PatientTimelineEvent>();
            // A booking is dated by StartDate when set, otherwise by Date. Its title is the
            // booking number with a leading "#", and the doctor's name, or null, is the
            // description.
            events.AddRange((await _ctx.Bookings.Where(b => b.PatientId == patientId && !b.IsDeleted)
                    .Select(b => new { b.Id, Date = b.StartDate ?? b.Date, b.Number, Doctor = b.Doctor != null ? b.Doctor.Name : null })
                    .ToListAsync(cancellationToken))
                .Select(b => Event(patientId, "Booking", $"#{b.Number}", b.Doctor, b.Date, nameof(Booking), b.Id)));
            // Examinations have no patient id of their own, so they are matched through their
            // booking. A null PositiveData becomes an empty title.
            events.AddRange((await _ctx.Examinations.Where(x => x.Booking!.PatientId == patientId && !x.IsDeleted)
                    .Select(x => new { x.Id, x.Date, x.PositiveData, x.SubjectiveData })
                    .ToListAsync(cancellationToken))
                .Select(x => Event(patientId, "Visit", x.PositiveData ?? "", x.SubjectiveData, x.Date, nameof(Examination), x.Id)));
            // Prescriptions carry no date or patient of their own. Both come from the examination
            // they belong to.
            events.AddRange((await _ctx.Prescriptions.Where(p => p.Examination.Booking!.PatientId == patientId && !p.IsDeleted)
                    .Select(p => new { p.Id, p.Examination.Date, Medication = p.Medication != null ? p.Medication.Name : null, p.Notes })
                    .ToListAsync(cancellationToken))
                .Select(p => Event(patientId, "Prescription", p.Medication ?? "", p.Notes, p.Date, nameof(Prescription), p.Id)));
            // Electronic prescriptions share the "Prescription" event type with the prescriptions
            // above. Their SourceEntityType tells the two apart.
            events.AddRange((await _ctx.EPrescriptions.Where(p => p.PatientId == patientId && !p.IsDeleted).ToListAsync(cancellationToken))
                .Select(p => Event(patientId, "Prescription", p.MedicationName, p.Instructions, p.PrescriptionDate, nameof(EPrescription), p.Id)));
            // The total is formatted with two decimals and the invariant culture, so 1234.5
            // becomes "1,234.50" on every server.
            events.AddRange((await _ctx.Invoices.Where(i => i.PatientId == patientId && !i.IsDeleted).ToListAsync(cancellationToken))
                .Select(i => Event(patientId, "Invoice", i.InvoiceNumber, i.TotalAmount.ToString("N2", CultureInfo.InvariantCulture), i.InvoiceDate, nameof(Invoice), i.Id)));
            events.AddRange((await _ctx.PatientDocuments.Where(d => d.PatientId == patientId && !d.IsDeleted)
                    .Select(d => new { d.Id, d.OriginalFileName, d.Description, d.UploadedAt })
                    .ToListAsync(cancellationToken))
                .Select(d => Event(patientId, "Document", d.OriginalFileName, d.Description, d.UploadedAt, nameof(PatientDocument), d.Id)));

            // The earlier events of the patient are replaced in the same save.
            _ctx.PatientTimelineEvents.RemoveRange(await _ctx.PatientTimelineEvents.Where(e => e.PatientId == patientId).ToListAsync(cancellationToken));
            // If any query above throws, the catch returns before SaveChangesAsync is reached.
            // Nothing has been saved, so the old events stay in place.
            _ctx.PatientTimelineEvents.AddRange(events);
            await _ctx.SaveChangesAsync(cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Records the source row's type name and id on each event. MapToDto passes them on, so a
    /// timeline entry can lead back to its record.
    /// </summary>
    private static PatientTimelineEvent Event(Guid patientId, string type, string title, string? description, DateTime date, string sourceType, Guid sourceId) => new()
    {
        PatientId = patientId, EventType = type, Title = title, Description = description,
        EventDate = date, SourceEntityType = sourceType, SourceEntityId = sourceId
    };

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
