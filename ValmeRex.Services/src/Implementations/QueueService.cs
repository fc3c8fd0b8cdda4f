/*
 * Runs a clinic's daily patient queue: check-in turns a booking into a numbered entry, and the
 * status methods move entries through Waiting, Called, InProgress and their end states, saving
 * through the clinic context. "Today" is the clinic-local day, taken from the tenant's time zone
 * in the server context and turned into a UTC window that the day-scoped queue queries match
 * CheckInTime against. Most read methods first reconcile open entries with their bookings, so
 * entries closed from the booking side show their final state. Completion and no-show also flag
 * the booking and, when a notifier and tenant are present, announce a queue change after saving.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Data.Tenancy;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public partial class QueueService : IQueueService
{
    private readonly ClinicDbContext _context;
    /// <summary>
    /// Used only to read the clinic profile's time zone id.
    /// </summary>
    private readonly ServerDbContext _serverContext;
    /// <summary>
    /// Supplies the current tenant for the time zone lookup and for change notifications.
    /// </summary>
    private readonly ITenantAccessor _tenantAccessor;
    /// <summary>
    /// May be null; completion and no-show then skip the notification step.
    /// </summary>
    private readonly IQueueChangeNotifier? _queueChangeNotifier;

    /// <summary>
    /// Statuses that reconciliation may still change; Completed, NoShow and Cancelled entries are
    /// never rewritten by it.
    /// </summary>
    private static readonly QueueStatus[] OpenStatuses =
        [QueueStatus.Waiting, QueueStatus.Called, QueueStatus.InProgress, QueueStatus.OnHold];

    public QueueService(ClinicDbContext context, ServerDbContext serverContext,
        ITenantAccessor tenantAccessor, IQueueChangeNotifier? queueChangeNotifier = null)
    {
        _context = context;
        _serverContext = serverContext;
        _tenantAccessor = tenantAccessor;
        _queueChangeNotifier = queueChangeNotifier;
    }

    /// <summary>
    /// A booking can be checked in once per clinic day; a second attempt in the same local day
    /// throws, but the next day it gets a fresh entry and a number counted from 1.
    /// </summary>
    public async Task<QueueEntryDto> CheckInAsync(QueueCheckInDto dto)
    {
        var booking = await _context.Set<Booking>()
            .Include(b => b.Patient)
            .FirstOrDefaultAsync(b => b.Id == dto.BookingId);

        if (booking == null)
            throw new InvalidOperationException("Booking not found");

        // Uses the same clinic-day window as numbering and the queue reads, so "already checked
        // in" and "today's queue" agree.
        var day = await GetClinicDayAsync();
        var existingEntry = await _context.Set<QueueEntry>()
            .FirstOrDefaultAsync(q => q.BookingId == dto.BookingId
                && q.CheckInTime >= day.StartUtc && q.CheckInTime < day.EndUtc);

        if (existingEntry != null)
            throw new InvalidOperationException("Patient already checked in today");

        // The number is the day's highest plus one, read before this entry is added.
        var nextNumber = await GetNextQueueNumberAsync();

        // A booking without a patient yields PatientId Guid.Empty. A priority string that is null
        // or doesn't parse falls back to Normal.
        var entry = new QueueEntry
        {
            BookingId = dto.BookingId,
            PatientId = booking.PatientId ?? Guid.Empty,
            QueueNumber = nextNumber,
            CheckInTime = DateTime.UtcNow,
            Status = QueueStatus.Waiting,
            Priority = Enum.TryParse<QueuePriority>(dto.Priority, out var priority)
                ? priority : QueuePriority.Normal,
            Notes = dto.Notes
        };

        _context.Set<QueueEntry>().Add(entry);
        await _context.SaveChangesAsync();

        // The entry's own Patient navigation isn't loaded here, so name and code come from the
        // booking's included patient.
        return MapToDto(entry, booking.Patient?.Name, booking.Patient?.Code);
    }

    /// <summary>
    /// Sets Called whatever the current status is and overwrites Room and AssignedTo; CalledTime is
    /// the end point of every wait-time figure in display and stats.
    /// </summary>
    public async Task<QueueEntryDto> CallPatientAsync(QueueCallDto dto)
    {
        var entry = await FindEntryAsync(dto.QueueEntryId);
        if (entry == null)
            throw new InvalidOperationException("Queue entry not found");

        entry.Status = QueueStatus.Called;
        entry.CalledTime = DateTime.UtcNow;
        entry.Room = dto.Room;
        entry.AssignedTo = dto.AssignedTo;

        await _context.SaveChangesAsync();
        return MapToDto(entry, entry.Patient?.Name, entry.Patient?.Code);
    }

    /// <summary>
    /// StartTime pairs with EndTime to give service duration in the stats.
    /// </summary>
    public async Task<QueueEntryDto> StartConsultationAsync(Guid queueEntryId)
    {
        var entry = await FindEntryAsync(queueEntryId);
        if (entry == null)
            throw new InvalidOperationException("Queue entry not found");

        entry.Status = QueueStatus.InProgress;
        entry.StartTime = DateTime.UtcNow;

        await _context.SaveChangesAsync();
        return MapToDto(entry, entry.Patient?.Name, entry.Patient?.Code);
    }

    public async Task<QueueEntryDto> CompleteConsultationAsync(Guid queueEntryId)
    {
        var entry = await FindEntryAsync(queueEntryId);
        if (entry == null)
            throw new InvalidOperationException("Queue entry not found");

        entry.Status = QueueStatus.Completed;
        entry.EndTime = DateTime.UtcNow;

        // The booking change is only applied to the tracked booking here; the single SaveChanges
        // below persists entry and booking together.
        await UpdateBookingAsync(entry.BookingId, b => b.IsExamined = true);
        await _context.SaveChangesAsync();
        // Runs after the save, so listeners that re-query see the committed state.
        await NotifyBookingsChangedAsync(entry.BookingId);

        return MapToDto(entry, entry.Patient?.Name, entry.Patient?.Code);
    }

    /// <summary>
    /// No EndTime is stamped, so no-shows never count toward service-time averages.
    /// </summary>
    public async Task<QueueEntryDto> MarkNoShowAsync(Guid queueEntryId)
    {
        var entry = await FindEntryAsync(queueEntryId);
        if (entry == null)
            throw new InvalidOperationException("Queue entry not found");

        entry.Status = QueueStatus.NoShow;

        await UpdateBookingAsync(entry.BookingId, b => b.IsAbsent = true);
        await _context.SaveChangesAsync();
        await NotifyBookingsChangedAsync(entry.BookingId);

        return MapToDto(entry, entry.Patient?.Name, entry.Patient?.Code);
    }

    /// <summary>
    /// Unlike completion and no-show, the booking is left untouched and no notification is sent.
    /// </summary>
    public async Task<QueueEntryDto> CancelQueueEntryAsync(Guid queueEntryId)
    {
        var entry = await FindEntryAsync(queueEntryId);
        if (entry == null)
            throw new InvalidOperationException("Queue entry not found");

        entry.Status = QueueStatus.Cancelled;
        await _context.SaveChangesAsync();
        return MapToDto(entry, entry.Patient?.Name, entry.Patient?.Code);
    }

    public async Task<QueueEntryDto> UpdatePriorityAsync(Guid queueEntryId, string priority)
    {
        var entry = await FindEntryAsync(queueEntryId);
        if (entry == null)
            throw new InvalidOperationException("Queue entry not found");

        // An unparseable priority leaves the entry unchanged and skips the save, but still returns
        // the current entry rather than failing.
        if (Enum.TryParse<QueuePriority>(priority, out var p))
        {
            entry.Priority = p;
            await _context.SaveChangesAsync();
        }
        return MapToDto(entry, entry.Patient?.Name, entry.Patient?.Code);
    }

    /// <summary>
    /// Lists today's bookings that have a patient, are neither absent nor examined, and have no
    /// queue entry in the current clinic day, ordered by booking number.
    /// </summary>
    public async Task<List<QueueAwaitingCheckInDto>> GetBookingsAwaitingCheckInAsync()
    {
        var day = await GetClinicDayAsync();
        // Kept as a query, not materialized, so the Contains below is composed into the booking
        // query instead of being loaded first.
        var checkedIn = _context.Set<QueueEntry>()
            .Where(q => q.BookingId != null
                && q.CheckInTime >= day.StartUtc && q.CheckInTime < day.EndUtc)
            .Select(q => q.BookingId!.Value);

        return await _context.Set<Booking>()
            .Where(b => b.Date.Date == day.Date)
            .Where(b => b.PatientId != null)
            .Where(b => !b.IsAbsent && !b.IsExamined)
            .Where(b => !checkedIn.Contains(b.Id))
            .OrderBy(b => b.Number)
            .Select(b => new QueueAwaitingCheckInDto
            {
                BookingId = b.Id,
                BookingNumber = b.Number,
                PatientName = b.Patient != null ? b.Patient.Name : null,
                PatientCode = b.Patient != null ? b.Patient.Code : null,
                StartDate = b.StartDate
            })
            .ToListAsync();
    }

    /// <summary>
    /// Reconciles first so the returned statuses reflect bookings changed elsewhere. The order is
    /// Emergency, High, Normal, then any other priority, with earlier check-in first within a rank;
    /// a High entry at 9:30 precedes a Normal one at 9:00.
    /// </summary>
    public async Task<List<QueueEntryDto>> GetTodayQueueAsync()
    {
        var day = await GetClinicDayAsync();
        await ReconcileWithBookingsAsync(day);
        return await _context.Set<QueueEntry>()
            .AsNoTracking()
            .Include(q => q.Patient)
            .Where(q => q.CheckInTime >= day.StartUtc && q.CheckInTime < day.EndUtc)
            .OrderBy(q => q.Priority == QueuePriority.Emergency ? 0 :
                          q.Priority == QueuePriority.High ? 1 :
                          q.Priority == QueuePriority.Normal ? 2 : 3)
            .ThenBy(q => q.CheckInTime)
            .Select(q => MapToDto(q, q.Patient != null ? q.Patient.Name : null,
                                    q.Patient != null ? q.Patient.Code : null))
            .ToListAsync();
    }

    /// <summary>
    /// Same ordering as the full queue, but only Waiting and Called entries, so anyone in
    /// consultation or finished drops out.
    /// </summary>
    public async Task<List<QueueEntryDto>> GetWaitingPatientsAsync()
    {
        var day = await GetClinicDayAsync();
        await ReconcileWithBookingsAsync(day);
        return await _context.Set<QueueEntry>()
            .AsNoTracking()
            .Include(q => q.Patient)
            .Where(q => q.CheckInTime >= day.StartUtc && q.CheckInTime < day.EndUtc
                && (q.Status == QueueStatus.Waiting || q.Status == QueueStatus.Called))
            .OrderBy(q => q.Priority == QueuePriority.Emergency ? 0 :
                     q.Priority == QueuePriority.High ? 1 :
                     q.Priority == QueuePriority.Normal ? 2 : 3)
            .ThenBy(q => q.CheckInTime)
            .Select(q => MapToDto(q, q.Patient != null ? q.Patient.Name : null,
                                    q.Patient != null ? q.Patient.Code : null))
            .ToListAsync();
    }

    /// <summary>
    /// Looks the entry up by id alone, with no day window and no reconciliation, so its status may
    /// lag its booking.
    /// </summary>
    public async Task<QueueEntryDto?> GetQueueEntryAsync(Guid id)
    {
        var entry = await _context.Set<QueueEntry>()
            .AsNoTracking()
            .Include(q => q.Patient)
            .FirstOrDefaultAsync(q => q.Id == id);
        return entry != null ? MapToDto(entry, entry.Patient?.Name, entry.Patient?.Code) : null;
    }

    /// <summary>
    /// If the patient checked in more than once today, the latest check-in wins.
    /// </summary>
    public async Task<QueueEntryDto?> GetPatientQueueStatusAsync(Guid patientId)
    {
        var day = await GetClinicDayAsync();
        await ReconcileWithBookingsAsync(day);
        var entry = await _context.Set<QueueEntry>()
            .AsNoTracking()
            .Include(q => q.Patient)
            .Where(q => q.PatientId == patientId
                && q.CheckInTime >= day.StartUtc && q.CheckInTime < day.EndUtc)
            .OrderByDescending(q => q.CheckInTime)
            .FirstOrDefaultAsync();
        return entry != null ? MapToDto(entry, entry.Patient?.Name, entry.Patient?.Code) : null;
    }

    /// <summary>
    /// Loads the day's entries once and splits them in memory. Waiting uses the queue's priority
    /// order, Called shows the most recently called first, and CurrentlyServing is the first
    /// InProgress entry in load order.
    /// </summary>
    public async Task<QueueDisplayDto> GetQueueDisplayAsync()
    {
        var day = await GetClinicDayAsync();
        await ReconcileWithBookingsAsync(day);
        var entries = await _context.Set<QueueEntry>()
            .AsNoTracking()
            .Include(q => q.Patient)
            .Where(q => q.CheckInTime >= day.StartUtc && q.CheckInTime < day.EndUtc)
            .ToListAsync();

        var waiting = entries
            .Where(e => e.Status == QueueStatus.Waiting)
            .OrderBy(e => e.Priority == QueuePriority.Emergency ? 0 :
                          e.Priority == QueuePriority.High ? 1 :
                          e.Priority == QueuePriority.Normal ? 2 : 3)
            .ThenBy(e => e.CheckInTime)
            .Select(e => MapToDto(e, e.Patient?.Name, e.Patient?.Code))
            .ToList();

        var called = entries
            .Where(e => e.Status == QueueStatus.Called)
            .OrderByDescending(e => e.CalledTime)
            .Select(e => MapToDto(e, e.Patient?.Name, e.Patient?.Code))
            .ToList();

        var currentlyServing = entries.FirstOrDefault(e => e.Status == QueueStatus.InProgress);

        // Minutes from check-in to call for completed entries only; the average is truncated, so
        // waits of 4.5 and 7 minutes give 5.
        var waitTimes = entries
            .Where(e => e.Status == QueueStatus.Completed && e.CalledTime.HasValue)
            .Select(e => (e.CalledTime!.Value - e.CheckInTime).TotalMinutes);

        return new QueueDisplayDto
        {
            WaitingPatients = waiting,
            CalledPatients = called,
            CurrentlyServing = currentlyServing != null
                ? MapToDto(currentlyServing, currentlyServing.Patient?.Name, currentlyServing.Patient?.Code)
                : null,
            TotalWaiting = waiting.Count,
            AverageWaitMinutes = waitTimes.Any() ? (int)waitTimes.Average() : 0,
            LastUpdated = DateTime.Now
        };
    }

    /// <summary>
    /// A passed date is read as a clinic-local date (its time part is dropped); null means the
    /// current clinic day. Reconciliation runs for past days too, so stats can settle entries left
    /// open on them.
    /// </summary>
    public async Task<QueueStatsDto> GetQueueStatsAsync(DateTime? date = null)
    {
        var day = await GetClinicDayAsync(date);
        await ReconcileWithBookingsAsync(day);
        var entries = await _context.Set<QueueEntry>()
            .AsNoTracking()
            .Where(q => q.CheckInTime >= day.StartUtc && q.CheckInTime < day.EndUtc)
            .ToListAsync();

        // The overall wait average uses completed entries that were called; service time narrows
        // these further to entries with both StartTime and EndTime.
        var waitTimes = entries
            .Where(e => e.Status == QueueStatus.Completed && e.CalledTime.HasValue)
            .ToList();

        var serviceTimes = waitTimes
            .Where(e => e.StartTime.HasValue && e.EndTime.HasValue)
            .ToList();

        return new QueueStatsDto
        {
            TotalCheckedIn = entries.Count,
            CurrentlyWaiting = entries.Count(e => e.Status == QueueStatus.Waiting),
            CurrentlyInProgress = entries.Count(e => e.Status == QueueStatus.InProgress),
            Completed = entries.Count(e => e.Status == QueueStatus.Completed),
            NoShow = entries.Count(e => e.Status == QueueStatus.NoShow),
            AverageWaitMinutes = waitTimes.Any()
                ? waitTimes.Average(e => (e.CalledTime!.Value - e.CheckInTime).TotalMinutes) : 0,
            AverageServiceMinutes = serviceTimes.Any()
                ? serviceTimes.Average(e => (e.EndTime!.Value - e.StartTime!.Value).TotalMinutes) : 0,
            HourlyDistribution = entries
                .GroupBy(e => TimeZoneInfo.ConvertTimeFromUtc(
                    DateTime.SpecifyKind(e.CheckInTime, DateTimeKind.Utc), day.TimeZone).Hour)
                .Select(g => new HourlyQueueDto
                {
                    Hour = g.Key,
                    Count = g.Count(),
                    AverageWait = g
                        .Where(e => e.CalledTime.HasValue)
                        .Select(e => (e.CalledTime!.Value - e.CheckInTime).TotalMinutes)
                        .DefaultIfEmpty(0)
                        .Average()
                })
                .OrderBy(h => h.Hour)
                .ToList()
        };
    }

    /// <summary>
    /// Numbering restarts each clinic day. The cast to int? makes MaxAsync on an empty day return
    /// null, which becomes 0, so the first number is 1.
    /// </summary>
    public async Task<int> GetNextQueueNumberAsync()
    {
        var day = await GetClinicDayAsync();
        var lastNumber = await _context.Set<QueueEntry>()
            .Where(q => q.CheckInTime >= day.StartUtc && q.CheckInTime < day.EndUtc)
            .MaxAsync(q => (int?)q.QueueNumber) ?? 0;

        return lastNumber + 1;
    }

    /// <summary>
    /// Brings the day's open entries in line with their bookings when a booking was closed
    /// elsewhere: an examined booking completes its entry, an absent one marks it a no-show, and a
    /// deleted booking cancels it.
    /// </summary>
    private async Task ReconcileWithBookingsAsync(ClinicDay day)
    {
        // Tracked on purpose: the status changes below are saved by the SaveChanges at the end.
        var open = await _context.Set<QueueEntry>()
            .Where(q => q.BookingId != null && OpenStatuses.Contains(q.Status)
                && q.CheckInTime >= day.StartUtc && q.CheckInTime < day.EndUtc)
            .ToListAsync();
        if (open.Count == 0) return;

        var bookingIds = open.Select(q => q.BookingId!.Value).Distinct().ToList();
        // Ignores global query filters so that bookings hidden by them are still loaded and their
        // flags read; a booking still absent from the result is treated as gone. Untracked because
        // only the flags are needed.
        var bookings = await _context.Set<Booking>()
            .IgnoreQueryFilters()
            .AsNoTracking()
            .Where(b => bookingIds.Contains(b.Id))
            .Select(b => new { b.Id, b.IsExamined, b.IsAbsent, b.IsDeleted })
            .ToDictionaryAsync(b => b.Id);

        var now = DateTime.UtcNow;
        var changed = false;
        foreach (var entry in open)
        {
            // Precedence is gone or deleted, then examined, then absent; a booking that is both
            // examined and absent completes its entry.
            if (!bookings.TryGetValue(entry.BookingId!.Value, out var booking) || booking.IsDeleted)
            {
                entry.Status = QueueStatus.Cancelled;
            }
            else if (booking.IsExamined)
            {
                entry.Status = QueueStatus.Completed;
                // Keeps an EndTime already set by CompleteConsultationAsync.
                entry.EndTime ??= now;
            }
            else if (booking.IsAbsent)
            {
                entry.Status = QueueStatus.NoShow;
            }
            else
            {
                continue;
            }
            changed = true;
        }

        // Saves only when something changed, so a read with nothing to reconcile costs no write.
        if (changed) await _context.SaveChangesAsync();
    }

    /// <summary>
    /// A null booking id does nothing. The update is applied but not saved; the caller's
    /// SaveChanges persists it.
    /// </summary>
    private async Task UpdateBookingAsync(Guid? bookingId, Action<Booking> update)
    {
        if (bookingId == null) return;
        // A query for an already tracked entity returns the existing instance without refreshing
        // its values, so a tracked copy is reloaded first to apply the update to current database
        // values.
        await ReloadIfTrackedAsync<Booking>(bookingId.Value);
        var booking = await _context.Set<Booking>()
            .FirstOrDefaultAsync(b => b.Id == bookingId);
        if (booking != null)
            update(booking);
    }

    private async Task<QueueEntry?> FindEntryAsync(Guid id)
    {
        // Same reload reason as for bookings, so status changes start from the stored row and not
        // an earlier state held in this context.
        await ReloadIfTrackedAsync<QueueEntry>(id);
        return await _context.Set<QueueEntry>()
            .Include(q => q.Patient)
            .FirstOrDefaultAsync(q => q.Id == id);
    }

    private async Task ReloadIfTrackedAsync<T>(Guid id) where T : BaseEntity
    {
        // Local only inspects entities this context already tracks; it does not query the
        // database.
        var tracked = _context.Set<T>().Local.FirstOrDefault(e => e.Id == id);
        if (tracked != null)
            await _context.Entry(tracked).ReloadAsync();
    }

    private async Task NotifyBookingsChangedAsync(Guid? bookingId)
    {
        // Nothing is sent without a booking id, a notifier or a current tenant; the notice carries
        // only the tenant id.
        if (bookingId == null || _queueChangeNotifier == null)
            return;

        if (_tenantAccessor.CurrentTenantId is Guid tenantId)
            await _queueChangeNotifier.NotifyQueueChangedAsync(tenantId);
    }

    private async Task<ClinicDay> GetClinicDayAsync(DateTime? date = null)
    {
        var timeZone = await GetClinicTimeZoneAsync();
        // With no date, the current UTC time is converted to clinic time to find the local date.
        var localDate = (date ?? TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, timeZone)).Date;
        // StartUtc is inclusive and EndUtc exclusive. In a zone at UTC+2, local day D runs from
        // 22:00 UTC the day before D to 22:00 UTC on D; days with a clock change give 23 or 25
        // hour windows.
        return new ClinicDay(
            localDate,
            StartOfDayUtc(localDate, timeZone),
            StartOfDayUtc(localDate.AddDays(1), timeZone),
            timeZone);
    }

    /// <summary>
    /// Falls back to the server's local zone when there is no profile for the tenant, the id is
    /// blank, or the system doesn't know it.
    /// </summary>
    private async Task<TimeZoneInfo> GetClinicTimeZoneAsync()
    {
        var tenantId = _tenantAccessor.CurrentTenantId;
        var timeZoneId = await _serverContext.ClinicProfiles
            .AsNoTracking()
            .Where(p => p.ClinicTenantId == tenantId)
            .Select(p => p.TimeZoneId)
            .FirstOrDefaultAsync();

        return !string.IsNullOrWhiteSpace(timeZoneId)
            && TimeZoneInfo.TryFindSystemTimeZoneById(timeZoneId, out var timeZone)
            ? timeZone
            : TimeZoneInfo.Local;
    }

    private static DateTime StartOfDayUtc(DateTime date, TimeZoneInfo timeZone)
    {
        var localStart = DateTime.SpecifyKind(date.Date, DateTimeKind.Unspecified);
        // If local midnight falls in a clock-change gap it doesn't exist and the conversion would
        // throw, so the start moves an hour later, for example to 01:00 when clocks jump from
        // 00:00 to 01:00.
        if (timeZone.IsInvalidTime(localStart))
            localStart = localStart.AddHours(1);
        return TimeZoneInfo.ConvertTimeToUtc(localStart, timeZone);
    }

    /// <summary>
    /// Status and priority become their enum names; patient name and code are passed in because the
    /// Patient navigation may not be loaded.
    /// </summary>
    private static QueueEntryDto MapToDto(QueueEntry entry, string? patientName, string? patientCode) => new()
    {
        Id = entry.Id,
        BookingId = entry.BookingId,
        PatientId = entry.PatientId,
        PatientName = patientName,
        PatientCode = patientCode,
        QueueNumber = entry.QueueNumber,
        CheckInTime = entry.CheckInTime,
        CalledTime = entry.CalledTime,
        StartTime = entry.StartTime,
        EndTime = entry.EndTime,
        Status = entry.Status.ToString(),
        Priority = entry.Priority.ToString(),
        AssignedTo = entry.AssignedTo,
        Room = entry.Room,
        Notes = entry.Notes,
        EstimatedWaitMinutes = entry.EstimatedWaitMinutes
    };

    /// <summary>
    /// Date is the clinic-local date; the UTC bounds form a half-open window, and TimeZone converts
    /// stored UTC times back to local hours.
    /// </summary>
    private readonly record struct ClinicDay(
        DateTime Date,
        DateTime StartUtc,
        DateTime EndUtc,
        TimeZoneInfo TimeZone);
}
