/*
 * Builds calendar views of clinic bookings read through the injected context: events in a date
 * range, one day, a Monday-to-Sunday week, a month, and the free slots on one day. GetWeekAsync
 * assembles its week by calling GetDayAsync for each day. The month view runs one query and groups
 * its results by day in memory. Day and month summaries use the same four counting rules. Every
 * event takes its status and colour from two private helpers that check the booking flags in the
 * same order.
 */
using Microsoft.EntityFrameworkCore;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.Interfaces;
using ValmeRex.Services.DTOs;

namespace ValmeRex.Services.Implementations;

public class CalendarService : ICalendarService
{
    /// <summary>
    /// This is the only state the service holds, and every query goes through it.
    /// </summary>
    private readonly ClinicDbContext _context;

    public CalendarService(ClinicDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// The range covers whole calendar days and includes both ends, because the times on start and
    /// end are dropped. An end of 00:00 on the 5th still returns all of the 5th's bookings.
    /// </summary>
    public async Task<List<CalendarEventDto>> GetEventsAsync(DateTime start, DateTime end)
    {
        var bookings = await _context.Set<Booking>()
            .Include(b => b.Patient)
            .Include(b => b.Resource)
            .Include(b => b.Doctor)
            .Where(b => b.Date >= start.Date && b.Date <= end.Date)
            .ToListAsync();

        // A booking with no StartDate is shown as all-day from 09:00. A missing EndDate is worked
        // out as start plus DurationMinutes, or plus 30 minutes when that is null. So an untimed
        // booking with no duration runs 09:00 to 09:30.
        return bookings.Select(b => new CalendarEventDto
        {
            Id = b.Id,
            Title = b.Patient?.Name ?? "Unknown Patient",
            Start = b.StartDate ?? b.Date.Date.AddHours(9), // Fallback
            End = b.EndDate ?? (b.StartDate ?? b.Date.Date.AddHours(9)).AddMinutes(b.DurationMinutes ?? 30),
            PatientName = b.Patient?.Name,
            PatientId = b.PatientId,
            Status = GetBookingStatus(b),
            Color = GetStatusColor(b),
            IsAllDay = (b.StartDate == null),
            Notes = null,
            ResourceId = b.ResourceId,
            ResourceName = b.Resource?.Name,
            DoctorId = b.DoctorEmployeeId,
            DoctorName = b.Doctor?.Name,
            Reason = b.SlotType,
            BranchId = b.BranchId
        }).ToList();
    }

    /// <summary>
    /// Untimed bookings sort by their date, which is midnight or later, so they can come before
    /// timed bookings on the same day; Number then orders ties.
    /// </summary>
    public async Task<CalendarDayDto> GetDayAsync(DateTime date)
    {
        var bookings = await _context.Set<Booking>()
            .Include(b => b.Patient)
            .Include(b => b.Resource)
            .Include(b => b.Doctor)
            .Where(b => b.Date.Date == date.Date)
            .OrderBy(b => b.StartDate ?? b.Date)
            .ThenBy(b => b.Number) // Tie-breaker
            .ToListAsync();

        // Confirmed and pending exclude examined and absent bookings. Completed and absent do not
        // exclude each other, so a booking flagged both is counted in both, and the four counts
        // can add up to more than the total.
        return new CalendarDayDto
        {
            Date = date.Date,
            TotalAppointments = bookings.Count,
            ConfirmedCount = bookings.Count(b => b.Confirmed == true && !b.IsExamined && !b.IsAbsent),
            PendingCount = bookings.Count(b => b.Confirmed != true && !b.IsExamined && !b.IsAbsent),
            CompletedCount = bookings.Count(b => b.IsExamined),
            AbsentCount = bookings.Count(b => b.IsAbsent),
            Appointments = bookings.Select(b => new CalendarEventDto
            {
                Id = b.Id,
                Title = b.Patient?.Name ?? "Unknown",
                Start = b.StartDate ?? b.Date.Date.AddHours(9).AddMinutes((double)(b.Number * 15)),
                End = b.EndDate ?? (b.StartDate != null ? b.StartDate.Value.AddMinutes(b.DurationMinutes ?? 30) : b.Date.Date.AddHours(9).AddMinutes((double)((b.Number + 1) * 15))),
                PatientName = b.Patient?.Name,
                PatientId = b.PatientId,
                Status = GetBookingStatus(b),
                Color = GetStatusColor(b),
                ResourceId = b.ResourceId,
                ResourceName = b.Resource?.Name,
                DoctorId = b.DoctorEmployeeId,
                DoctorName = b.Doctor?.Name,
                Reason = b.SlotType
            }).ToList()
        };
    }

    /// <summary>
    /// Only whole days are stepped over, so weekStart keeps its time of day. GetDayAsync compares
    /// dates alone, so that time does not change which bookings are found.
    /// </summary>
    public async Task<CalendarWeekDto> GetWeekAsync(DateTime weekStart)
    {
        // A Sunday steps back six days to the Monday before it.
        while (weekStart.DayOfWeek != DayOfWeek.Monday)
        {
            weekStart = weekStart.AddDays(-1);
        }
        // Six days after the Monday is the Sunday. A Wednesday the 10th gives Monday the 8th to
        // Sunday the 14th.
        var weekEnd = weekStart.AddDays(6);

        var days = new List<CalendarDayDto>();
        for (var date = weekStart; date <= weekEnd; date = date.AddDays(1))
        {
            // GetDayAsync is called once per day, so a week runs seven queries.
            days.Add(await GetDayAsync(date));
        }

        return new CalendarWeekDto
        {
            WeekStart = weekStart,
            WeekEnd = weekEnd,
            Days = days,
            TotalAppointments = days.Sum(d => d.TotalAppointments)
        };
    }

    public async Task<CalendarMonthDto> GetMonthAsync(int year, int month)
    {
        // An invalid year or month makes this constructor throw before any query runs.
        var firstDay = new DateTime(year, month, 1);
        // The day before the next month's first is this month's last day, so February 2024 gives
        // the 29th.
        var lastDay = firstDay.AddMonths(1).AddDays(-1);

        // Only counts are needed here, so related entities are not loaded.
        var bookings = await _context.Set<Booking>()
            .Where(b => b.Date.Year == year && b.Date.Month == month)
            .ToListAsync();

        var days = new List<CalendarDayDto>();
        for (var date = firstDay; date <= lastDay; date = date.AddDays(1))
        {
            // Each day's bookings are picked out of the one month list in memory, so the month
            // costs a single database query.
            var dayBookings = bookings.Where(b => b.Date.Date == date.Date).ToList();
            days.Add(new CalendarDayDto
            {
                Date = date,
                TotalAppointments = dayBookings.Count,
                ConfirmedCount = dayBookings.Count(b => b.Confirmed == true && !b.IsExamined && !b.IsAbsent),
                PendingCount = dayBookings.Count(b => b.Confirmed != true && !b.IsExamined && !b.IsAbsent),
                CompletedCount = dayBookings.Count(b => b.IsExamined),
                AbsentCount = dayBookings.Count(b => b.IsAbsent)
            });
        }

        // The dictionary applies the day rules to the whole month, so a booking that is both
        // examined and absent appears under both keys here too.
        var statsByStatus = new Dictionary<string, int>
        {
            ["Confirmed"] = bookings.Count(b => b.Confirmed == true && !b.IsExamined && !b.IsAbsent),
            ["Pending"] = bookings.Count(b => b.Confirmed != true && !b.IsExamined && !b.IsAbsent),
            ["Completed"] = bookings.Count(b => b.IsExamined),
            ["Absent"] = bookings.Count(b => b.IsAbsent)
        };

        return new CalendarMonthDto
        {
            Year = year,
            Month = month,
            MonthName = firstDay.ToString("MMMM yyyy"),
            Days = days,
            TotalAppointments = bookings.Count,
            StatsByStatus = statsByStatus
        };
    }

    /// <summary>
    /// Only bookings with a StartDate can block a slot, so untimed bookings never reduce
    /// availability.
    /// </summary>
    public async Task<List<DateTime>> GetAvailableSlotsAsync(DateTime date, int durationMinutes = 30)
    {
        var bookings = await _context.Set<Booking>()
            .Where(b => b.Date.Date == date.Date && b.StartDate != null)
            .Select(b => new { b.StartDate, b.EndDate, b.DurationMinutes })
            .ToListAsync();

        var availableSlots = new List<DateTime>();
        // A zero or negative duration would stop the loop from moving forward, so the method
        // returns an empty list, though the query above has already run.
        if (durationMinutes <= 0)
            return availableSlots;

        var startTime = date.Date.AddHours(8); // Clinic opens at 8 AM
        var endTime = date.Date.AddHours(18); // Clinic closes at 6 PM

        // Slots step by the duration from 8:00, and only slots that finish by 18:00 are kept. For
        // 45 minutes that gives 13 slots, the last being 17:00 to 17:45.
        for (var slot = startTime; slot.AddMinutes(durationMinutes) <= endTime; slot = slot.AddMinutes(durationMinutes))
        {
            // A booking without an EndDate is treated as lasting DurationMinutes, or 30 minutes.
            // Take a booking at 09:00 with neither value and 30-minute slots: the 09:00 slot is
            // blocked and the 09:30 slot is free.
            var slotEnd = slot.AddMinutes(durationMinutes);
            // The overlap test is half-open, so a booking that ends exactly at the slot start does
            // not block it.
            var isAvailable = !bookings.Any(b =>
                (b.StartDate < slotEnd && (b.EndDate ?? b.StartDate.Value.AddMinutes(b.DurationMinutes ?? 30)) > slot));

            if (isAvailable)
                availableSlots.Add(slot);
        }

        return availableSlots;
    }

    private static string GetBookingStatus(Booking b)
    {
        // Absent outranks examined, which outranks confirmed. GetStatusColor must follow the same
        // order so colour and status agree.
        if (b.IsAbsent) return "Absent";
        if (b.IsExamined) return "Completed";
        if (b.Confirmed == true) return "Confirmed";
        return "Pending";
    }

    /// <summary>
    /// The colour is a hex string with one value for each status returned by GetBookingStatus.
    /// </summary>
    private static string GetStatusColor(Booking b)
    {
        if (b.IsAbsent) return "#F44336"; // Red
        if (b.IsExamined) return "#4CAF50"; // Green
        if (b.Confirmed == true) return "#2196F3"; // Blue
        return "#FF9800"; // Orange (Pending)
    }
}
