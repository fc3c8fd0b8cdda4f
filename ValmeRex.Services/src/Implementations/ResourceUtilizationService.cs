/*
 * Reports daily utilization of rooms and of doctors against a fixed capacity of 16 slots. The slot
 * counts come from the active weekly schedule slot templates for the weekday of the given date.
 * Each method loads the non-deleted rooms or employees and that weekday's templates, then counts
 * slots per owner in memory using the same rounding rule. Failures are caught and returned as a
 * failed OperationResult with the exception message.
 */
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class ResourceUtilizationService : IResourceUtilizationService
{
    private readonly ClinicDbContext _context;

    public ResourceUtilizationService(ClinicDbContext context)
    {
        _context = context;
    }

    public async Task<OperationResult<IEnumerable<ResourceUtilizationDto>>> GetRoomUtilizationAsync(
        DateTime date, CancellationToken cancellationToken = default)
    {
        try
        {
            var rooms = await _context.Rooms
                .Where(r => !r.IsDeleted)
                .ToListAsync(cancellationToken);

            // Only the weekday of the date is used, so every Monday, for example, gives the same
            // figures.
            var dayOfWeek = date.DayOfWeek;
            var templates = await _context.ScheduleSlotTemplates
                .Where(t => t.DayOfWeek == dayOfWeek && t.IsActive)
                .ToListAsync(cancellationToken);

            var result = rooms.Select(room =>
            {
                // Templates are matched to the room by RoomId.
                var slotsForDay = templates.Where(t => t.RoomId == room.Id);
                var totalSlots = slotsForDay.Sum(t =>
                {
                    // The duration is floored at 1 minute so that a zero or negative
                    // SlotDurationMinutes cannot divide by zero. Each template yields the ceiling
                    // of its span divided by the duration, and at least 1. For example,
                    // 09:00-12:00 at 45 minutes gives 4, 09:00-10:00 at 25 minutes gives 2.4,
                    // rounded up to 3, and a span of zero or less still counts as 1.
                    var durationMin = Math.Max(1, t.SlotDurationMinutes);
                    return Math.Max(1, (int)Math.Ceiling((t.EndTime - t.StartTime).TotalMinutes / durationMin));
                });
                // The cap keeps the rate a fraction within 0-1: 20 slots report 1 (100%). A room
                // with no templates has 0.
                totalSlots = Math.Min(16, totalSlots);

                // UsedSlots, BookingsToday and the rate all carry the capped template slot count,
                // measured against the fixed 16 in TotalSlots.
                return new ResourceUtilizationDto
                {
                    RoomId = room.Id,
                    RoomName = room.Name,
                    RoomType = room.Type.ToString(),
                    TotalSlots = 16,
                    UsedSlots = totalSlots,
                    UtilizationRate = (decimal)totalSlots / 16,
                    BookingsToday = totalSlots
                };
            }).ToList();

            return OperationResult<IEnumerable<ResourceUtilizationDto>>.Success(result);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<ResourceUtilizationDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<DoctorUtilizationDto>>> GetDoctorUtilizationAsync(
        DateTime date, CancellationToken cancellationToken = default)
    {
        try
        {
            var employees = await _context.Employees
                .Where(e => !e.IsDeleted)
                .ToListAsync(cancellationToken);

            var dayOfWeek = date.DayOfWeek;
            // These are the same rows as the room query, loaded with the same filter, so a
            // template counts toward both its room and its employee.
            var templates = await _context.ScheduleSlotTemplates
                .Where(t => t.DayOfWeek == dayOfWeek && t.IsActive)
                .ToListAsync(cancellationToken);

            var result = employees.Select(employee =>
            {
                var slots = templates.Where(t => t.EmployeeId == employee.Id);
                var totalSlots = slots.Sum(t =>
                {
                    var durationMin = Math.Max(1, t.SlotDurationMinutes);
                    return Math.Max(1, (int)Math.Ceiling((t.EndTime - t.StartTime).TotalMinutes / durationMin));
                });
                // The same cap as for rooms keeps AvailableSlots between 0 and 16. For example, 10
                // slots give 6 available and a rate of 0.625.
                totalSlots = Math.Min(16, totalSlots);

                // AvgConsultationTime is a fixed 30 minutes for every doctor and is not computed
                // from data.
                return new DoctorUtilizationDto
                {
                    EmployeeId = employee.Id,
                    EmployeeName = employee.Name,
                    AvailableSlots = Math.Max(0, 16 - totalSlots),
                    BookedSlots = totalSlots,
                    UtilizationRate = (decimal)totalSlots / 16,
                    AvgConsultationTime = TimeSpan.FromMinutes(30)
                };
            }).ToList();

            return OperationResult<IEnumerable<DoctorUtilizationDto>>.Success(result);
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<DoctorUtilizationDto>>.Failure(ex.Message);
        }
    }
}
