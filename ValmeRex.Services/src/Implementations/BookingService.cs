/*
 * Manages clinic bookings on top of the booking and patient repositories, and returns every
 * outcome as an OperationResult: each public method catches exceptions and turns the message into
 * a failure. Create and update share the same steps in slightly different order: an optional
 * conflict check through FindConflictsAsync and Interval, a patient existence check, per-day queue
 * numbering, the save, then a reload with navigations so MapToDto can fill names. Any change to a
 * day's queue calls NotifyQueueChangedAsync: create, delete, a move to another day, examined and
 * absent. That call reaches the notifier only when the tenant accessor yields a current tenant id.
 */
namespace ValmeRex.Services.Implementations;

using ValmeRex.Data.Models;
using ValmeRex.Data.Repositories;
using ValmeRex.Data.Tenancy;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

/// <summary>
/// Service for Booking operations.
/// </summary>
public class BookingService(
    IBookingRepository bookingRepository,
    IPatientRepository patientRepository,
    IQueueChangeNotifier queueChangeNotifier,
    ITenantAccessor tenantAccessor) : IBookingService
{
    private readonly IBookingRepository _bookingRepository = bookingRepository;
    private readonly IPatientRepository _patientRepository = patientRepository;
    private readonly IQueueChangeNotifier _queueChangeNotifier = queueChangeNotifier;
    private readonly ITenantAccessor _tenantAccessor = tenantAccessor;
    /// <summary>
    /// Length used by Interval when a booking has neither a later explicit end nor a positive
    /// duration, so every timed booking gets a non-empty interval for overlap tests.
    /// </summary>
    private const int DefaultDurationMinutes = 15;

    public async Task<OperationResult<IEnumerable<BookingDto>>> GetBookingsByDateAsync(DateTime date, CancellationToken cancellationToken = default)
    {
        try
        {
            var bookings = await _bookingRepository.GetBookingsByDateAsync(date, cancellationToken);
            // Select is deferred, so MapToDto runs only when the caller enumerates the returned
            // sequence.
            return OperationResult<IEnumerable<BookingDto>>.Success(bookings.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<BookingDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<BookingDto>>> GetBookingsByPatientAsync(Guid patientId, CancellationToken cancellationToken = default)
    {
        try
        {
            var bookings = await _bookingRepository.GetBookingsByPatientAsync(patientId, cancellationToken);
            return OperationResult<IEnumerable<BookingDto>>.Success(bookings.Select(MapToDto));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<BookingDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<BookingDto>> GetBookingByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // Uses the with-patient query so MapToDto can fill PatientName and PatientCode; a
            // missing id yields a not-found error rather than a plain failure message.
            var booking = await _bookingRepository.GetBookingWithPatientAsync(id, cancellationToken);
            if (booking == null)
            {
                var notFound = new OperationResult<BookingDto>();
                notFound.AddNotFoundError("Booking");
                return notFound;
            }

            return OperationResult<BookingDto>.Success(MapToDto(booking));
        }
        catch (Exception ex)
        {
            return OperationResult<BookingDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Read-only preview of the same check that create and update use, so a caller can show clashes
    /// before saving; it runs even when AllowOverlap is set.
    /// </summary>
    public async Task<OperationResult<List<BookingConflictDto>>> CheckConflictsAsync(BookingCreateUpdateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            return OperationResult<List<BookingConflictDto>>.Success(await FindConflictsAsync(dto, cancellationToken));
        }
        catch (Exception ex)
        {
            return OperationResult<List<BookingConflictDto>>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Only bookings stored under dto.Date are compared, so a clash with a booking on another day
    /// is never reported. Each existing booking yields at most one conflict, chosen in priority
    /// order patient, resource, doctor.
    /// </summary>
    private async Task<List<BookingConflictDto>> FindConflictsAsync(BookingCreateUpdateDto dto, CancellationToken cancellationToken)
    {
        var (start, end) = Interval(dto.StartDate, dto.EndDate, dto.DurationMinutes);
        var sameDay = await _bookingRepository.GetBookingsByDateAsync(dto.Date, cancellationToken);
        var conflicts = new List<BookingConflictDto>();

        // Skipping dto.Id keeps an update from clashing with its own stored copy; on create dto.Id
        // is null, so this test skips nothing. Absent bookings no longer hold a slot and are
        // ignored.
        foreach (var existing in sameDay.Where(b => b.Id != dto.Id && !b.IsAbsent))
        {
            var (existingStart, existingEnd) = Interval(existing.StartDate, existing.EndDate, existing.DurationMinutes);
            // Half-open test, so intervals that only touch do not overlap. Example: a new 09:00
            // booking with no end or duration resolves to 09:00–09:15; an existing 09:15–09:30
            // gives 09:00 < 09:30 true but 09:15 < 09:15 false, so no overlap, while an existing
            // 09:10 start would overlap. Untimed bookings never overlap.
            var overlaps = start.HasValue && existingStart.HasValue
                && start.Value < existingEnd
                && existingStart < end;
            BookingConflictKind? kind = null;

            // The same patient twice on one day also conflicts when either booking lacks a start
            // time, since no overlap can be ruled out then; resource and doctor clashes need a
            // real overlap.
            if (dto.PatientId != null && existing.PatientId == dto.PatientId && (overlaps || !(start.HasValue && existingStart.HasValue)))
                kind = BookingConflictKind.SamePatient;
            else if (dto.ResourceId != null && existing.ResourceId == dto.ResourceId && overlaps)
                kind = BookingConflictKind.SameResource;
            else if (dto.DoctorEmployeeId != null && existing.DoctorEmployeeId == dto.DoctorEmployeeId && overlaps)
                kind = BookingConflictKind.SameDoctor;

            if (kind is null)
                continue;

            // Reports the existing booking's resolved times, so its end may be computed rather
            // than stored.
            conflicts.Add(new BookingConflictDto
            {
                BookingId = existing.Id,
                Kind = kind.Value,
                Number = existing.Number,
                PatientName = existing.Patient?.Name,
                StartDate = existingStart,
                EndDate = existingEnd,
                ResourceName = existing.Resource?.Name,
                DoctorName = existing.Doctor?.Name
            });
        }

        return conflicts;
    }

    /// <summary>Explicit end wins; else duration; else a 15-minute fallback.</summary>
    private static (DateTime? Start, DateTime? End) Interval(DateTime? start, DateTime? end, int? durationMinutes)
    {
        // A booking without a start has no interval, and the overlap test then treats it as never
        // overlapping. An explicit end counts only if it is later than start, and a duration only
        // if positive: start 10:00, end 09:50 and duration 0 resolve to 10:15.
        if (start is null)
            return (null, null);

        var resolvedEnd = end is { } explicitEnd && explicitEnd > start.Value
            ? explicitEnd
            : start.Value.AddMinutes(durationMinutes is > 0 ? durationMinutes.Value : DefaultDurationMinutes);

        return (start, resolvedEnd);
    }

    private static OperationResult<BookingDto> ConflictFailure(List<BookingConflictDto> conflicts)
    {
        // Precondition: conflicts is non-empty, which both callers check first. Only the first
        // conflict shapes the message; the rest are dropped.
        var first = conflicts[0];
        // Falls back to the queue number when the clashing booking has no start time, giving a
        // message such as "already booked at 7".
        var when = first.StartDate?.ToString("HH:mm") ?? first.Number.ToString();
        // The default arm covers SameResource.
        var message = first.Kind switch
        {
            BookingConflictKind.SamePatient => $"This patient is already booked at {when}.",
            BookingConflictKind.SameDoctor => $"{first.DoctorName ?? "This doctor"} is already booked at {when}.",
            _ => $"{first.ResourceName ?? "This chair"} is already booked at {when}."
        };
        return OperationResult<BookingDto>.Failure(message);
    }

    public async Task<OperationResult<BookingDto>> CreateBookingAsync(BookingCreateUpdateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // With AllowOverlap the caller accepts clashes and the check is skipped. Conflicts are
            // checked before the patient lookup, so a clash is reported even when the patient id
            // does not exist.
            if (!dto.AllowOverlap)
            {
                var conflicts = await FindConflictsAsync(dto, cancellationToken);
                if (conflicts.Count > 0)
                    return ConflictFailure(conflicts);
            }

            if (dto.PatientId != null)
            {
                var patient = await _patientRepository.ExistsAsync(dto.PatientId.Value, cancellationToken);
                if (!patient)
                {
                    var notFound = new OperationResult<BookingDto>();
                    notFound.AddNotFoundError("Patient");
                    return notFound;
                }
            }

            // Numbers are per day: the repository supplies the next queue number for dto.Date
            // before the insert.
            var nextNumber = await _bookingRepository.GetNextQueueNumberAsync(dto.Date, cancellationToken);

            // New bookings start present, unexamined and unchecked; Confirmed becomes true when
            // the caller leaves it null.
            var booking = new Booking
            {
                PatientId = dto.PatientId,
                Date = dto.Date,
                StartDate = dto.StartDate,
                EndDate = dto.EndDate,
                Number = nextNumber,
                Confirmed = dto.Confirmed ?? true,
                IsAbsent = false,
                IsExamined = false,
                IsAssistChecked = false,
                BookingType = (BookingType)dto.BookingType,
                DurationMinutes = dto.DurationMinutes,
                ResourceId = dto.ResourceId,
                DoctorEmployeeId = dto.DoctorEmployeeId,
                BranchId = dto.BranchId,
                TreatmentSeriesId = dto.TreatmentSeriesId,
                SlotType = dto.SlotType
            };

            // The notification goes out once the row is saved. The booking is then reloaded so the
            // returned DTO carries patient, resource, doctor and series names, which the freshly
            // built entity would not supply.
            var createdBooking = await _bookingRepository.AddAsync(booking, cancellationToken);
            await NotifyQueueChangedAsync(cancellationToken);
            var bookingWithPatient = await _bookingRepository.GetBookingWithPatientAsync(createdBooking.Id, cancellationToken);

            return OperationResult<BookingDto>.Success(MapToDto(bookingWithPatient!));
        }
        catch (Exception ex)
        {
            return OperationResult<BookingDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<BookingDto>> UpdateBookingAsync(BookingCreateUpdateDto dto, CancellationToken cancellationToken = default)
    {
        try
        {
            // Update works on the stored row, so an id is needed to load it.
            if (dto.Id == null)
                return OperationResult<BookingDto>.Failure("Booking ID is required for update.");

            var booking = await _bookingRepository.GetByIdAsync(dto.Id.Value, cancellationToken);
            if (booking == null)
            {
                var notFound = new OperationResult<BookingDto>();
                notFound.AddNotFoundError("Booking");
                return notFound;
            }

            // The patient lookup runs only when the patient changes; clearing the patient to null
            // needs no check.
            if (dto.PatientId != null && dto.PatientId != booking.PatientId)
            {
                var patient = await _patientRepository.ExistsAsync(dto.PatientId.Value, cancellationToken);
                if (!patient)
                {
                    var notFound = new OperationResult<BookingDto>();
                    notFound.AddNotFoundError("Patient");
                    return notFound;
                }
            }

            // Runs after validation here; FindConflictsAsync excludes dto.Id, so the booking never
            // clashes with itself.
            if (!dto.AllowOverlap)
            {
                var conflicts = await FindConflictsAsync(dto, cancellationToken);
                if (conflicts.Count > 0)
                    return ConflictFailure(conflicts);
            }

            // Compares calendar days only, so a time change within the same day keeps the queue
            // number and sends no notification. A move to another day takes that day's next
            // number, and the old day's numbers are left as they are.
            var movedDay = booking.Date.Date != dto.Date.Date;
            if (movedDay)
                booking.Number = await _bookingRepository.GetNextQueueNumberAsync(dto.Date, cancellationToken);

            // Every editable field is overwritten from the DTO, so callers must send the full
            // booking. IsAbsent, IsExamined, IsAssistChecked and EnterNumber are not touched here.
            booking.PatientId = dto.PatientId;
            booking.Date = dto.Date;
            booking.StartDate = dto.StartDate;
            booking.EndDate = dto.EndDate;
            booking.Confirmed = dto.Confirmed;
            booking.BookingType = (BookingType)dto.BookingType;
            booking.DurationMinutes = dto.DurationMinutes;
            booking.ResourceId = dto.ResourceId;
            booking.DoctorEmployeeId = dto.DoctorEmployeeId;
            booking.BranchId = dto.BranchId;
            booking.TreatmentSeriesId = dto.TreatmentSeriesId;
            booking.SlotType = dto.SlotType;

            await _bookingRepository.UpdateAsync(booking, cancellationToken);

            if (movedDay)
                await NotifyQueueChangedAsync(cancellationToken);

            var bookingWithPatient = await _bookingRepository.GetBookingWithPatientAsync(dto.Id.Value, cancellationToken);

            return OperationResult<BookingDto>.Success(MapToDto(bookingWithPatient!));
        }
        catch (Exception ex)
        {
            return OperationResult<BookingDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteBookingAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            // Checking first means a missing id gives a not-found result rather than reaching
            // DeleteAsync.
            var exists = await _bookingRepository.ExistsAsync(id, cancellationToken);
            if (!exists)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError("Booking");
                return notFound;
            }

            await _bookingRepository.DeleteAsync(id, cancellationToken);
            // The removed booking leaves the queue, so listeners are told.
            await NotifyQueueChangedAsync(cancellationToken);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<BookingDto>> MarkAsExaminedAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var booking = await _bookingRepository.GetByIdAsync(id, cancellationToken);
            if (booking == null)
            {
                var notFound = new OperationResult<BookingDto>();
                notFound.AddNotFoundError("Booking");
                return notFound;
            }

            // Only sets the flag; marking an examined booking again saves the same value and
            // notifies again.
            booking.IsExamined = true;
            await _bookingRepository.UpdateAsync(booking, cancellationToken);
            await NotifyQueueChangedAsync(cancellationToken);
            
            var bookingWithPatient = await _bookingRepository.GetBookingWithPatientAsync(id, cancellationToken);
            return OperationResult<BookingDto>.Success(MapToDto(bookingWithPatient!));
        }
        catch (Exception ex)
        {
            return OperationResult<BookingDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<BookingDto>> MarkAsAbsentAsync(Guid id, CancellationToken cancellationToken = default)
    {
        try
        {
            var booking = await _bookingRepository.GetByIdAsync(id, cancellationToken);
            if (booking == null)
            {
                var notFound = new OperationResult<BookingDto>();
                notFound.AddNotFoundError("Booking");
                return notFound;
            }

            // Once absent, the booking is skipped by FindConflictsAsync, so its slot can be booked
            // again without AllowOverlap.
            booking.IsAbsent = true;
            await _bookingRepository.UpdateAsync(booking, cancellationToken);
            await NotifyQueueChangedAsync(cancellationToken);
            
            var bookingWithPatient = await _bookingRepository.GetBookingWithPatientAsync(id, cancellationToken);
            return OperationResult<BookingDto>.Success(MapToDto(bookingWithPatient!));
        }
        catch (Exception ex)
        {
            return OperationResult<BookingDto>.Failure(ex.Message);
        }
    }

    private async Task NotifyQueueChangedAsync(CancellationToken cancellationToken)
    {
        // Without a current tenant id the change is not broadcast. The booking change itself has
        // already been saved by then.
        if (_tenantAccessor.CurrentTenantId is Guid tenantId)
        {
            await _queueChangeNotifier.NotifyQueueChangedAsync(tenantId, cancellationToken);
        }
    }

    /// <summary>
    /// Navigation names stay null when the booking was loaded without them, which is why callers
    /// map the with-patient reload. BookingType is sent both as its number and as its enum name.
    /// </summary>
    private static BookingDto MapToDto(Booking booking) => new()
    {
        Id = booking.Id,
        PatientId = booking.PatientId,
        PatientName = booking.Patient?.Name,
        PatientCode = booking.Patient?.Code,
        Date = booking.Date,
        StartDate = booking.StartDate,
        EndDate = booking.EndDate,
        Number = booking.Number,
        EnterNumber = booking.EnterNumber,
        Confirmed = booking.Confirmed,
        IsAbsent = booking.IsAbsent,
        IsExamined = booking.IsExamined,
        IsAssistChecked = booking.IsAssistChecked,
        BookingType = (int)booking.BookingType,
        BookingTypeName = booking.BookingType.ToString(),
        DurationMinutes = booking.DurationMinutes,
        ResourceId = booking.ResourceId,
        ResourceName = booking.Resource?.Name,
        DoctorEmployeeId = booking.DoctorEmployeeId,
        BranchId = booking.BranchId,
        DoctorName = booking.Doctor?.Name,
        TreatmentSeriesId = booking.TreatmentSeriesId,
        TreatmentSeriesName = booking.TreatmentSeries?.Name,
        SlotType = booking.SlotType
    };
}
