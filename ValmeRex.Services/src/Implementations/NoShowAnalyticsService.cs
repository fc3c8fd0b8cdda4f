/*
 * Computes no-show statistics for bookings whose date falls inside an inclusive range, skipping
 * deleted ones. The bookings are loaded into memory once, and absences are counted and grouped
 * there. A second query then fetches the name and code only for the ten patients with the most
 * absences. The results come back wrapped in an OperationResult, and any exception is reported as
 * a failure message.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace ValmeRex.Services.Implementations;

public class NoShowAnalyticsService : INoShowAnalyticsService
{
    private readonly ClinicDbContext _ctx;

    public NoShowAnalyticsService(ClinicDbContext context)
    {
        _ctx = context;
    }

    public async Task<OperationResult<NoShowAnalyticsDto>> GetAnalyticsAsync(DateTime startDate, DateTime endDate, CancellationToken ct = default)
    {
        try
        {
            // Get all appointments in the date range
            var appointments = await _ctx.Set<Booking>()
                .Where(b => b.Date >= startDate && b.Date <= endDate && !b.IsDeleted)
                .ToListAsync(ct);

            var totalAppointments = appointments.Count;
            var noShows = appointments.Where(b => b.IsAbsent).ToList();
            var noShowCount = noShows.Count;
            // The rate is a fraction, not a percent, rounded to three places: 7 absences in 40
            // bookings give 0.175. With no bookings the rate is 0, which avoids dividing by zero.
            var noShowRate = totalAppointments > 0 ? Math.Round((decimal)noShowCount / totalAppointments, 3) : 0;

            // Group by day of week
            var noShowsByDayOfWeek = noShows
                .GroupBy(b => b.Date.DayOfWeek.ToString())
                .ToDictionary(g => g.Key, g => g.Count());

            // Group by month
            var noShowsByMonth = noShows
                .GroupBy(b => b.Date.ToString("yyyy-MM"))
                .ToDictionary(g => g.Key, g => g.Count());

            // Top patients with most no-shows
            var topNoShowPatientIds = noShows
                .Where(b => b.PatientId.HasValue)
                .GroupBy(b => b.PatientId!.Value)
                .OrderByDescending(g => g.Count())
                .Take(10)
                .Select(g => new { PatientId = g.Key, Count = g.Count() })
                .ToList();

            // Get patient names
            var patientIds = topNoShowPatientIds.Select(t => t.PatientId).ToList();
            // Looks up only the patient ids kept in the top ten, keyed by id so each count can be
            // matched to its name and code.
            var patients = await _ctx.Set<Patient>()
                .Where(p => patientIds.Contains(p.Id))
                .Select(p => new { p.Id, p.Name, p.Code })
                .ToDictionaryAsync(p => p.Id, ct);

            var topNoShowPatients = new Dictionary<string, int>();
            // Entries are added in descending count order, and bookings without a patient id were
            // already dropped before ranking.
            foreach (var item in topNoShowPatientIds)
            {
                if (patients.TryGetValue(item.PatientId, out var patient))
                {
                    topNoShowPatients[$"{patient.Name} ({patient.Code})"] = item.Count;
                }
                else
                {
                    // A patient id with no matching patient row still appears in the result, keyed
                    // by the id itself.
                    topNoShowPatients[item.PatientId.ToString()] = item.Count;
                }
            }

            var result = new NoShowAnalyticsDto
            {
                TotalAppointments = totalAppointments,
                NoShowCount = noShowCount,
                NoShowRate = noShowRate,
                NoShowsByDayOfWeek = noShowsByDayOfWeek,
                NoShowsByMonth = noShowsByMonth,
                TopNoShowPatients = topNoShowPatients
            };

            return OperationResult<NoShowAnalyticsDto>.Success(result);
        }
        catch (Exception ex)
        {
            // Any exception, including cancellation through the token, becomes a failed result
            // that carries only the message.
            return OperationResult<NoShowAnalyticsDto>.Failure(ex.Message);
        }
    }
}
