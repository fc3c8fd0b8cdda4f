/*
 * Manages telehealth sessions stored through a generic repository. It creates sessions in the
 * Pending state with a generated meeting id and join path, looks them up by id or booking, and
 * moves them to InProgress and then Completed while recording times and duration. It also lists
 * sessions that have not started yet. Every public method catches any exception and returns it as
 * a failed OperationResult holding only the message. Methods that return a DTO load Patient and
 * Employee through Include, so MapToDto can fill in both names.
 */
using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations
{
    public class TelehealthService : ITelehealthService
    {
        /// <summary>
        /// This repository is the only state in the class, and every method reads or writes through
        /// it.
        /// </summary>
        private readonly IRepository<TelehealthSession> _sessionRepository;

        public TelehealthService(IRepository<TelehealthSession> sessionRepository)
        {
            _sessionRepository = sessionRepository;
        }

        public async Task<OperationResult<TelehealthSessionDto>> CreateSessionAsync(
            TelehealthSessionCreateDto dto, CancellationToken cancellationToken = default)
        {
            try
            {
                // Format "N" gives 32 hex digits with no hyphens, and the range keeps the first
                // 12. The same value goes into MeetingUrl, so the join path always ends with the
                // MeetingId.
                var meetingId = Guid.NewGuid().ToString("N")[..12];
                var session = new TelehealthSession
                {
                    BookingId = dto.BookingId,
                    PatientId = dto.PatientId,
                    EmployeeId = dto.EmployeeId,
                    Status = TelehealthStatus.Pending,
                    MeetingId = meetingId,
                    MeetingUrl = $"/telehealth/join/{meetingId}",
                    Provider = dto.Provider ?? "WebRTC"
                };

                // The entity that AddAsync returns is used only for its Id. The session is then
                // read again with Patient and Employee included so the DTO carries their names.
                var created = await _sessionRepository.AddAsync(session, cancellationToken);
                return OperationResult<TelehealthSessionDto>.Success(
                    MapToDto(await _sessionRepository.Query()
                        .Include(s => s.Patient).Include(s => s.Employee)
                        .FirstOrDefaultAsync(s => s.Id == created.Id, cancellationToken)!));
            }
            catch (Exception ex)
            {
                // Repository and database exceptions land here too. Only the message reaches the
                // caller.
                return OperationResult<TelehealthSessionDto>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult<TelehealthSessionDto>> GetSessionByIdAsync(
            Guid id, CancellationToken cancellationToken = default)
        {
            try
            {
                var session = await _sessionRepository.Query()
                    .Include(s => s.Patient).Include(s => s.Employee)
                    .FirstOrDefaultAsync(s => s.Id == id, cancellationToken);

                // A missing session gives a result that carries a not-found error and is not built
                // through Failure.
                if (session == null)
                {
                    var result = new OperationResult<TelehealthSessionDto>();
                    result.AddNotFoundError("TelehealthSession");
                    return result;
                }
                return OperationResult<TelehealthSessionDto>.Success(MapToDto(session));
            }
            catch (Exception ex)
            {
                return OperationResult<TelehealthSessionDto>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult<TelehealthSessionDto>> GetSessionByBookingAsync(
            Guid bookingId, CancellationToken cancellationToken = default)
        {
            try
            {
                // No ordering is applied. If several sessions share a booking, the row the
                // database returns first is used.
                var session = await _sessionRepository.Query()
                    .Include(s => s.Patient).Include(s => s.Employee)
                    .FirstOrDefaultAsync(s => s.BookingId == bookingId, cancellationToken);

                if (session == null)
                {
                    var result = new OperationResult<TelehealthSessionDto>();
                    result.AddNotFoundError("TelehealthSession");
                    return result;
                }
                return OperationResult<TelehealthSessionDto>.Success(MapToDto(session));
            }
            catch (Exception ex)
            {
                return OperationResult<TelehealthSessionDto>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult<TelehealthSessionDto>> StartSessionAsync(
            Guid id, CancellationToken cancellationToken = default)
        {
            try
            {
                // The session is loaded without navigations because only its own fields change.
                // The DTO comes from a second query after the update.
                var session = await _sessionRepository.GetByIdAsync(id, cancellationToken);
                if (session == null)
                {
                    var result = new OperationResult<TelehealthSessionDto>();
                    result.AddNotFoundError("TelehealthSession");
                    return result;
                }

                // The current status is not checked, so a Completed session can be set back to
                // InProgress here.
                session.Status = TelehealthStatus.InProgress;
                // StartedAt takes the local clock, and EndSessionAsync measures duration against
                // the local clock as well. ModifiedAt takes UTC.
                session.StartedAt = DateTime.Now;
                session.ModifiedAt = DateTime.UtcNow;
                await _sessionRepository.UpdateAsync(session, cancellationToken);
                return OperationResult<TelehealthSessionDto>.Success(
                    MapToDto(await _sessionRepository.Query()
                        .Include(s => s.Patient).Include(s => s.Employee)
                        .FirstOrDefaultAsync(s => s.Id == id, cancellationToken)!));
            }
            catch (Exception ex)
            {
                return OperationResult<TelehealthSessionDto>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult<TelehealthSessionDto>> EndSessionAsync(
            Guid id, string? notes = null, int? qualityRating = null,
            CancellationToken cancellationToken = default)
        {
            try
            {
                var session = await _sessionRepository.GetByIdAsync(id, cancellationToken);
                if (session == null)
                {
                    var result = new OperationResult<TelehealthSessionDto>();
                    result.AddNotFoundError("TelehealthSession");
                    return result;
                }

                // The session is marked Completed whatever its status was before.
                session.Status = TelehealthStatus.Completed;
                session.EndedAt = DateTime.Now;
                // Notes and QualityRating always overwrite the stored values. Passing null clears
                // them, and non-null notes are trimmed first.
                session.Notes = notes?.Trim();
                session.QualityRating = qualityRating;
                // A session that was never started keeps its existing DurationMinutes.
                if (session.StartedAt.HasValue)
                {
                    // The cast truncates to whole minutes. For example, a start at 10:00:00 and an
                    // end at 10:47:50 give 47.83, which is stored as 47.
                    session.DurationMinutes = (int)(DateTime.Now - session.StartedAt.Value).TotalMinutes;
                }
                session.ModifiedAt = DateTime.UtcNow;
                await _sessionRepository.UpdateAsync(session, cancellationToken);
                return OperationResult<TelehealthSessionDto>.Success(
                    MapToDto(await _sessionRepository.Query()
                        .Include(s => s.Patient).Include(s => s.Employee)
                        .FirstOrDefaultAsync(s => s.Id == id, cancellationToken)!));
            }
            catch (Exception ex)
            {
                return OperationResult<TelehealthSessionDto>.Failure(ex.Message);
            }
        }

        public async Task<OperationResult<IEnumerable<TelehealthSessionDto>>> GetUpcomingSessionsAsync(
            Guid? employeeId = null, CancellationToken cancellationToken = default)
        {
            try
            {
                // Upcoming means Pending or Scheduled. InProgress and Completed sessions are left
                // out.
                var query = _sessionRepository.Query()
                    .Include(s => s.Patient).Include(s => s.Employee)
                    .Where(s => s.Status == TelehealthStatus.Pending || s.Status == TelehealthStatus.Scheduled);

                // Without an employeeId, upcoming sessions for all employees are returned.
                if (employeeId.HasValue)
                {
                    query = query.Where(s => s.EmployeeId == employeeId.Value);
                }

                // Results are ordered oldest-created first.
                var sessions = await query.OrderBy(s => s.CreatedAt).ToListAsync(cancellationToken);
                return OperationResult<IEnumerable<TelehealthSessionDto>>.Success(
                    sessions.Select(MapToDto));
            }
            catch (Exception ex)
            {
                return OperationResult<IEnumerable<TelehealthSessionDto>>.Failure(ex.Message);
            }
        }

        /// <summary>
        /// The names are null when Patient or Employee was not loaded. Status is sent as the enum
        /// member's name, not its number.
        /// </summary>
        private static TelehealthSessionDto MapToDto(TelehealthSession s)
        {
            return new TelehealthSessionDto
            {
                Id = s.Id,
                BookingId = s.BookingId,
                PatientId = s.PatientId,
                PatientName = s.Patient?.Name,
                EmployeeId = s.EmployeeId,
                EmployeeName = s.Employee?.Name,
                StartedAt = s.StartedAt,
                EndedAt = s.EndedAt,
                DurationMinutes = s.DurationMinutes,
                Status = s.Status.ToString(),
                MeetingUrl = s.MeetingUrl,
                Provider = s.Provider,
                Notes = s.Notes,
                QualityRating = s.QualityRating
            };
        }
    }
}
