/*
 * Manages patient check-in sessions: today's queue, single lookups, plain create, update and
 * delete, and a desk checklist kept per booking. The checklist methods allow a booking to own
 * several sessions and act on the one that Latest picks. GetChecklistsAsync, FindChecklistAsync
 * and SaveChecklistAsync all share that rule. SaveChecklistAsync either inserts the first session
 * for a booking or updates its latest one. When the insert throws DbUpdateException, it detaches
 * the rejected entity through the injected DbContext and falls back to a session saved in the
 * meantime. Every public method turns an exception into a failed OperationResult.
 */
using System.Linq.Expressions;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using Microsoft.EntityFrameworkCore;
namespace ValmeRex.Services.Implementations;
public class CheckInService : ICheckInService
{
    private readonly IRepository<CheckInSession> _repository;
    /// <summary>
    /// Used only in SaveChecklistAsync, to detach an entity whose insert failed.
    /// </summary>
    private readonly DbContext _context;
    public CheckInService(IRepository<CheckInSession> repository, DbContext context)
    {
        _repository = repository;
        _context = context;
    }
    public async Task<OperationResult<IEnumerable<CheckInSessionDto>>> GetTodaySessionsAsync(CancellationToken ct = default)
    {
        try
        {
            // The cutoff is UTC midnight of the current day, with no upper bound, so any session
            // whose CheckInTime is at or after it is listed, earliest first.
            var today = DateTime.UtcNow.Date;
            var entities = await _repository.Query()
                .Include(e => e.Patient)
                .Where(e => e.CheckInTime >= today)
                .OrderBy(e => e.CheckInTime)
                .ToListAsync(ct);
            return OperationResult<IEnumerable<CheckInSessionDto>>.Success(entities.Select(MapToDto));
        }
        catch (Exception ex) { return OperationResult<IEnumerable<CheckInSessionDto>>.Failure(ex.Message); }
    }
    public async Task<OperationResult<CheckInSessionDto>> GetSessionByIdAsync(Guid id, CancellationToken ct = default)
    {
        try 
        {
            var entity = await _repository.Query()
                .Include(x => x.Patient)
                .FirstOrDefaultAsync(x => x.Id == id, ct);
            // A missing id gives a not-found error rather than Failure, so callers can tell
            // absence from an exception.
            if (entity is null) { var r = new OperationResult<CheckInSessionDto>(); r.AddNotFoundError("CheckInSession"); return r; }
            
            return OperationResult<CheckInSessionDto>.Success(MapToDto(entity));
        }
        catch (Exception ex) { return OperationResult<CheckInSessionDto>.Failure(ex.Message); }
    }
    public async Task<OperationResult<CheckInSessionDto>> CheckInPatientAsync(CheckInSessionDto dto, CancellationToken ct = default)
    {
        try
        {
            // Status is always Started and CheckInTime is always the current UTC time, whatever
            // the DTO holds. CalledTime and CompletedTime are left unset.
            var entity = new CheckInSession 
            { 
                PatientId = dto.PatientId, 
                BookingId = dto.BookingId,
                Status = CheckInStatus.Started,
                CheckInCode = dto.CheckInCode,
                CheckInTime = DateTime.UtcNow,
                QueuePosition = dto.QueuePosition,
                ConsentVerified = dto.ConsentVerified,
                InsuranceVerified = dto.InsuranceVerified,
                DemographicsConfirmed = dto.DemographicsConfirmed,
                QuestionnaireCompleted = dto.QuestionnaireCompleted,
                Notes = dto.Notes
            };
            return OperationResult<CheckInSessionDto>.Success(MapToDto(await _repository.AddAsync(entity, ct)));
        }
        catch (Exception ex) { return OperationResult<CheckInSessionDto>.Failure(ex.Message); }
    }
    public async Task<OperationResult<CheckInSessionDto>> UpdateSessionAsync(Guid id, CheckInSessionDto dto, CancellationToken ct = default)
    {
        try
        {
            // Every listed field is overwritten with the DTO's value, nulls included. PatientId,
            // BookingId, CheckInCode and CheckInTime are never changed here.
            var entity = await _repository.GetByIdAsync(id, ct);
            if (entity is null) { var r = new OperationResult<CheckInSessionDto>(); r.AddNotFoundError("CheckInSession"); return r; }
            
            entity.Status = dto.Status;
            entity.CalledTime = dto.CalledTime;
            entity.CompletedTime = dto.CompletedTime;
            entity.QueuePosition = dto.QueuePosition;
            entity.ConsentVerified = dto.ConsentVerified;
            entity.InsuranceVerified = dto.InsuranceVerified;
            entity.DemographicsConfirmed = dto.DemographicsConfirmed;
            entity.QuestionnaireCompleted = dto.QuestionnaireCompleted;
            entity.Notes = dto.Notes;
            // ModifiedAt is the first sort key in Latest, so an updated session ranks ahead of
            // sessions with older timestamps for the same booking.
            entity.ModifiedAt = DateTime.UtcNow;
            
            await _repository.UpdateAsync(entity, ct);
            return OperationResult<CheckInSessionDto>.Success(MapToDto(entity));
        }
        catch (Exception ex) { return OperationResult<CheckInSessionDto>.Failure(ex.Message); }
    }
    public async Task<OperationResult> DeleteSessionAsync(Guid id, CancellationToken ct = default)
    {
        try { await _repository.DeleteAsync(id, ct); return OperationResult.Success(); }
        catch (Exception ex) { return OperationResult.Failure(ex.Message); }
    }

    public async Task<OperationResult<List<CheckInSessionDto>>> GetChecklistsAsync(List<Guid> bookingIds, CancellationToken ct = default)
    {
        try
        {
            // A null or empty list returns an empty success without querying.
            if (bookingIds is null || bookingIds.Count == 0)
                return OperationResult<List<CheckInSessionDto>>.Success(new());

            // Several check-in sessions can serve one booking; keep the latest.
            var sessions = await _repository.Query()
                .Where(e => e.BookingId != null && bookingIds.Contains(e.BookingId.Value))
                .ToListAsync(ct);
            // Grouping by BookingId yields one DTO per booking that has sessions, and bookings
            // with none are simply absent. Patient is not included, so PatientName comes back
            // null.
            return OperationResult<List<CheckInSessionDto>>.Success(sessions
                .GroupBy(e => e.BookingId)
                .Select(g => MapToDto(Latest(g)))
                .ToList());
        }
        catch (Exception ex) { return OperationResult<List<CheckInSessionDto>>.Failure(ex.Message); }
    }

    /// <summary>
    /// Creates the booking's check-in session on first save; every later save updates the
    /// latest one. The desk checkboxes and the notes are all that is saved.
    /// </summary>
    public async Task<OperationResult<CheckInSessionDto>> SaveChecklistAsync(CheckInSessionDto dto, CancellationToken ct = default)
    {
        try
        {
            // The property pattern unwraps the nullable BookingId and also rejects Guid.Empty.
            if (dto.BookingId is not { } bookingId || bookingId == Guid.Empty)
                return OperationResult<CheckInSessionDto>.Failure("A check-in checklist belongs to a booking.");
            if (dto.PatientId == Guid.Empty)
                return OperationResult<CheckInSessionDto>.Failure("A check-in checklist needs the patient.");

            var entity = await FindChecklistAsync(bookingId, ct);

            if (entity is null)
            {
                // No session for this booking yet: the first save creates it. If the insert
                // fails, detach the doomed row and use a session saved in the meantime.
                var started = new CheckInSession
                {
                    PatientId = dto.PatientId,
                    BookingId = bookingId,
                    Status = CheckInStatus.Started,
                    CheckInTime = DateTime.UtcNow,
                    DemographicsConfirmed = dto.DemographicsConfirmed,
                    ConsentVerified = dto.ConsentVerified,
                    QuestionnaireCompleted = dto.QuestionnaireCompleted,
                    InsuranceVerified = dto.InsuranceVerified,
                    Notes = dto.Notes,
                };
                try
                {
                    // The first save returns straight after the insert, so it never reaches the
                    // update below.
                    return OperationResult<CheckInSessionDto>.Success(MapToDto(await _repository.AddAsync(started, ct)));
                }
                catch (DbUpdateException)
                {
                    // Detaching drops the failed Added entity from the change tracker, so a later
                    // save through the same context does not attempt that insert again.
                    _context.Entry(started).State = EntityState.Detached;
                    // The lookup is repeated to catch a session that another request created for
                    // this booking between the first lookup and the insert. The DTO's values are
                    // then applied to that session below.
                    entity = await FindChecklistAsync(bookingId, ct);
                    // No other session was saved, so the failure stands.
                    if (entity is null)
                        throw;
                }
            }

            // Only the four checkboxes and the notes are copied, so status, times and queue
            // position stay as they were.
            entity.DemographicsConfirmed = dto.DemographicsConfirmed;
            entity.ConsentVerified = dto.ConsentVerified;
            entity.QuestionnaireCompleted = dto.QuestionnaireCompleted;
            entity.InsuranceVerified = dto.InsuranceVerified;
            entity.Notes = dto.Notes;
            entity.ModifiedAt = DateTime.UtcNow;

            await _repository.UpdateAsync(entity, ct);
            return OperationResult<CheckInSessionDto>.Success(MapToDto(entity));
        }
        catch (Exception ex) { return OperationResult<CheckInSessionDto>.Failure(ex.Message); }
    }

    /// <summary>A booking can own more than one session; returns the latest, or null.</summary>
    private async Task<CheckInSession?> FindChecklistAsync(Guid bookingId, CancellationToken ct)
    {
        var sessions = await _repository.Query().Where(e => e.BookingId == bookingId).ToListAsync(ct);
        // Latest calls First, which throws on an empty sequence, so the Count check turns "no
        // sessions" into null.
        return sessions.Count == 0 ? null : Latest(sessions);
    }

    /// <summary>
    /// Sorts by ModifiedAt, or CreatedAt if it was never modified, then by CheckInTime. For
    /// example, session A created at 09:00 and modified at 10:00 has the key 10:00, while
    /// unmodified session B created at 09:30 has the key 09:30, so A wins. Callers must pass a
    /// non-empty sequence.
    /// </summary>
    private static CheckInSession Latest(IEnumerable<CheckInSession> sessions) =>
        sessions.OrderByDescending(e => e.ModifiedAt ?? e.CreatedAt)
                .ThenByDescending(e => e.CheckInTime)
                .First();

    /// <summary>
    /// PatientName uses null-conditional access, so sessions loaded without Patient map with a null
    /// name.
    /// </summary>
    private static CheckInSessionDto MapToDto(CheckInSession e) => new()
    {
        Id = e.Id, PatientId = e.PatientId, PatientName = e.Patient?.Name,
        BookingId = e.BookingId, Status = e.Status, CheckInCode = e.CheckInCode,
        CheckInTime = e.CheckInTime, CalledTime = e.CalledTime, CompletedTime = e.CompletedTime,
        QueuePosition = e.QueuePosition, ConsentVerified = e.ConsentVerified,
        InsuranceVerified = e.InsuranceVerified, DemographicsConfirmed = e.DemographicsConfirmed,
        QuestionnaireCompleted = e.QuestionnaireCompleted, Notes = e.Notes
    };
}
