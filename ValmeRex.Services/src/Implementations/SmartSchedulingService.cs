/*
 * Proposes appointment slots for a patient by walking each day of a date range through the active
 * weekly slot templates. Each template window is cut into fixed-length slots, and slots outside
 * the preferred time of day or overlapping a blockout are dropped. When no provider is given, the
 * employee who examined the patient most often is used, and templates are then limited to that
 * employee. Generation stops once the requested count is reached, and the slots are returned
 * ordered by a time-of-day score, highest first. Exceptions become a failed result with the
 * message.
 */
using ValmeRex.Data.DbContext;
using Microsoft.EntityFrameworkCore;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;

namespace ValmeRex.Services.Implementations;

public class SmartSchedulingService : ISmartSchedulingService
{
    private readonly ClinicDbContext _context;
    public SmartSchedulingService(ClinicDbContext context) { _context = context; }

    public async Task<OperationResult<IEnumerable<ScheduleSuggestionDto>>> GetSuggestionsAsync(ScheduleOptimizationRequestDto request, CancellationToken cancellationToken = default)
    {
        try
        {
            var suggestions = new List<ScheduleSuggestionDto>();

            var preferredEmployeeId = request.PreferredEmployeeId;
            if (!preferredEmployeeId.HasValue)
            {
                // Counts this patient's past examinations per employee and takes the most frequent
                // one. It yields null when there are none, which leaves templates for all
                // employees in play.
                preferredEmployeeId = await _context.Examinations.Include(e => e.Booking)
                    .Where(e => e.Booking != null && e.Booking.PatientId == request.PatientId && e.EmployeeId.HasValue)
                    .GroupBy(e => e.EmployeeId)
                    .OrderByDescending(g => g.Count())
                    .Select(g => g.Key)
                    .FirstOrDefaultAsync(cancellationToken);
            }

            // Loaded only to put its name on each suggestion, so names stay null when no provider
            // is known.
            var employee = preferredEmployeeId.HasValue
                ? await _context.Employees.FirstOrDefaultAsync(e => e.Id == preferredEmployeeId.Value, cancellationToken)
                : null;

            // A start not after today moves to tomorrow, so same-day slots are never offered. An
            // end not after the start becomes start plus seven days, which the inclusive day loop
            // covers as eight days.
            var from = request.DateFrom.Date > DateTime.Today ? request.DateFrom : DateTime.Today.AddDays(1);
            var to = request.DateTo > from ? request.DateTo : from.AddDays(7);

            var templates = await _context.ScheduleSlotTemplates
                .Where(t => t.IsActive && (!preferredEmployeeId.HasValue || t.EmployeeId == preferredEmployeeId.Value))
                .ToListAsync(cancellationToken);

            // Blockouts are narrowed by date overlap only, and the exact time, employee and room
            // checks happen per slot below.
            var blockouts = await _context.ScheduleBlockouts
                .Where(b => b.StartDateTime.Date <= to.Date && b.EndDateTime.Date >= from.Date)
                .ToListAsync(cancellationToken);

            // At least one suggestion is sought even when MaxSuggestions is zero or negative.
            var maxSuggestions = Math.Max(1, request.MaxSuggestions);
            var minPreferred = request.PreferredTimeFrom;
            var maxPreferred = request.PreferredTimeTo;

            for (var day = from.Date; day <= to.Date && suggestions.Count < maxSuggestions; day = day.AddDays(1))
            {
                var weekday = day.DayOfWeek;
                foreach (var template in templates.Where(t => t.DayOfWeek == weekday))
                {
                    var templateStart = template.StartTime;
                    var templateEnd = template.EndTime;
                    // Durations below five minutes are raised to five, which also keeps the
                    // stepping loop moving on zero or negative values.
                    var slotDuration = Math.Max(5, template.SlotDurationMinutes);

                    for (var time = templateStart; time < templateEnd && suggestions.Count < maxSuggestions; time = time.Add(TimeSpan.FromMinutes(slotDuration)))
                    {
                        var slotEnd = time.Add(TimeSpan.FromMinutes(slotDuration));
                        // A trailing slot that would run past the template end is dropped, so
                        // 09:00–10:00 with 25-minute slots gives only 09:00 and 09:25.
                        if (slotEnd > templateEnd) break;
                        // Preferred bounds test only the slot start, so a slot starting exactly at
                        // the preferred end is still offered.
                        if (minPreferred.HasValue && time < minPreferred.Value) continue;
                        if (maxPreferred.HasValue && time > maxPreferred.Value) continue;

                        var slotStartDateTime = day.Add(time);
                        var slotEndDateTime = day.Add(slotEnd);
                        // A blockout with no employee or no room applies to every employee or
                        // room. The overlap test is half-open, so a blockout ending exactly at a
                        // slot's start does not block it.
                        var blocked = blockouts.Any(b =>
                            (!b.EmployeeId.HasValue || b.EmployeeId == template.EmployeeId) &&
                            (!b.RoomId.HasValue || b.RoomId == template.RoomId) &&
                            b.StartDateTime < slotEndDateTime && slotStartDateTime < b.EndDateTime);
                        if (blocked) continue;

                        suggestions.Add(new ScheduleSuggestionDto
                        {
                            SuggestedDate = day,
                            SuggestedTime = time,
                            EmployeeId = template.EmployeeId,
                            EmployeeName = employee?.Name,
                            RoomId = template.RoomId,
                            RoomName = null,
                            Score = ComputeScore(time),
                            Reason = preferredEmployeeId.HasValue ? "Available with preferred provider" : "Available slot"
                        });
                    }
                }
            }

            // Sorting happens after the cap, so the limit keeps the earliest slots in day and
            // template order, and the score then only reorders them.
            return OperationResult<IEnumerable<ScheduleSuggestionDto>>.Success(suggestions.OrderByDescending(s => s.Score));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<ScheduleSuggestionDto>>.Failure(ex.Message);
        }
    }

    private static decimal ComputeScore(TimeSpan slot)
    {
        // Hours is the hour of day, so starts from 10:00 to 14:59 score 0.90, 09:00–09:59 and
        // 15:00–16:59 score 0.75, and all others score 0.60.
        return slot.Hours is >= 10 and <= 14 ? 0.90m : slot.Hours is >= 9 and <= 16 ? 0.75m : 0.60m;
    }
}
