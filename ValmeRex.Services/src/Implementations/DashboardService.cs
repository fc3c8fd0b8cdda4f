/*
 * Computes read-only dashboard figures from the server database: headline counts, a merged
 * recent-activity feed, per-day booking summaries, patient demographics and a day-by-day
 * examination series. Each public method runs its own queries through the shared context field,
 * awaiting them one after another, and builds new DTOs from the results without writing anything
 * back. Date windows start from the local DateTime.Today, so "today" and "this month" follow the
 * server clock. Some grouping runs in the database, while booking summaries and age groups are
 * computed in memory after rows are loaded.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using System.Linq;

namespace ValmeRex.Services.Implementations
{
    /// <summary>
    /// Service implementation for dashboard statistics and analytics.
    /// </summary>
    public class DashboardService : IDashboardService
    {
        /// <summary>
        /// Injected through the constructor and used by every method; queries are awaited in
        /// sequence, never concurrently on this context.
        /// </summary>
        private readonly ServerDbContext _context;

        public DashboardService(ServerDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Gets comprehensive dashboard statistics.
        /// </summary>
        public async Task<DashboardStatsDto> GetDashboardStatsAsync(CancellationToken cancellationToken = default)
        {
            // Tomorrow at midnight is the exclusive upper bound, so bookings at any time of day
            // today fall inside the window; startOfMonth is midnight on the 1st.
            var today = DateTime.Today;
            var tomorrow = today.AddDays(1);
            var startOfMonth = new DateTime(today.Year, today.Month, 1);

            var totalPatients = await _context.Patients.AsNoTracking().CountAsync(cancellationToken);
            var totalMedications = await _context.Medications.AsNoTracking().CountAsync(m => m.IsActive, cancellationToken);
            var newPatients = await _context.Patients.AsNoTracking().CountAsync(p => p.CreateDate >= startOfMonth, cancellationToken);
            var examinations = await _context.Examinations.AsNoTracking().CountAsync(e => e.Date >= startOfMonth, cancellationToken);

            // Combine all today booking metrics into a single query instead of 4 separate COUNT calls.
            var bookingsToday = await _context.Bookings.AsNoTracking()
                .Where(b => b.Date >= today && b.Date < tomorrow)
                .GroupBy(_ => 1)
                .Select(g => new
                {
                    Total = g.Count(),
                    Completed = g.Count(b => b.IsExamined),
                    Pending = g.Count(b => !b.IsExamined && !b.IsAbsent),
                    Absent = g.Count(b => b.IsAbsent)
                })
                .FirstOrDefaultAsync(cancellationToken);

            // Grouping by a constant gives one group when today has bookings and none otherwise,
            // so bookingsToday is null on an empty day and each field falls back to 0. Pending
            // excludes both examined and absent bookings, while a booking flagged as both counts
            // in Completed and in Absent.
            return new DashboardStatsDto
            {
                TotalPatients = totalPatients,
                TotalMedications = totalMedications,
                NewPatientsThisMonth = newPatients,
                ExaminationsThisMonth = examinations,
                TotalBookingsToday = bookingsToday?.Total ?? 0,
                CompletedExaminationsToday = bookingsToday?.Completed ?? 0,
                PendingBookingsToday = bookingsToday?.Pending ?? 0,
                AbsentBookingsToday = bookingsToday?.Absent ?? 0
            };
        }

        /// <summary>
        /// Gets recent activities for dashboard display.
        /// </summary>
        public async Task<IEnumerable<RecentActivityDto>> GetRecentActivitiesAsync(
            int count = 10,
            CancellationToken cancellationToken = default)
        {
            // Take a proportional share of recent records per type so the dashboard reflects balanced activity.
            var takePerType = Math.Max(1, (int)Math.Ceiling(count / 3.0));

            // takePerType is at least 1 and rounds up; with count 10 it is 4, so up to 12 rows are
            // fetched before the final cut to 10.
            var recentPatients = await _context.Patients.AsNoTracking()
                .OrderByDescending(p => p.CreateDate)
                .Take(takePerType)
                .Select(p => new RecentActivityDto
                {
                    Description = $"New patient registered: {p.Name}",
                    Subject = p.Name,
                    Icon = "PersonAdd",
                    Timestamp = p.CreateDate,
                    Type = "Patient"
                })
                .ToListAsync(cancellationToken);

            // Patient names are read through navigation properties inside the projection, so the
            // query joins the related rows itself.
            var recentBookings = await _context.Bookings.AsNoTracking()
                .OrderByDescending(b => b.Date)
                .Take(takePerType)
                .Select(b => new RecentActivityDto
                {
                    Description = $"Booking for {b.Patient.Name}",
                    Subject = b.Patient.Name,
                    Icon = "EventNote",
                    Timestamp = b.Date,
                    Type = "Booking"
                })
                .ToListAsync(cancellationToken);

            var recentExaminations = await _context.Examinations.AsNoTracking()
                .OrderByDescending(e => e.Date)
                .Take(takePerType)
                .Select(e => new RecentActivityDto
                {
                    Description = $"Examination completed for {e.Booking.Patient.Name}",
                    Subject = e.Booking.Patient.Name,
                    Icon = "MedicalServices",
                    Timestamp = e.Date,
                    Type = "Examination"
                })
                .ToListAsync(cancellationToken);

            // The three lists are merged in memory, re-sorted newest first and cut to count; with
            // 4+4+4 rows and count 10, the two oldest are dropped. The result is a lazy sequence
            // over the lists, evaluated when enumerated.
            return recentPatients
                .Concat(recentBookings)
                .Concat(recentExaminations)
                .OrderByDescending(a => a.Timestamp)
                .Take(count);
        }

        /// <summary>
        /// Gets booking summary statistics for a specific date range.
        /// </summary>
        public async Task<IEnumerable<BookingSummaryDto>> GetBookingSummaryAsync(
            DateTime startDate,
            DateTime endDate,
            CancellationToken cancellationToken = default)
        {
            // Both bounds are inclusive and full booking entities are loaded, with tracking left
            // on; if endDate is a midnight value, bookings later on that day fall outside the
            // range.
            var bookings = await _context.Bookings
                .Where(b => b.Date >= startDate && b.Date <= endDate)
                .ToListAsync(cancellationToken);

            // Grouping by calendar date happens in memory, so days with no bookings produce no
            // entry, and the list is sorted by ascending date.
            var summaries = bookings
                .GroupBy(b => b.Date.Date)
                .Select(g => new BookingSummaryDto
                {
                    Date = g.Key,
                    TotalBookings = g.Count(),
                    Examined = g.Count(b => b.IsExamined),
                    Pending = g.Count(b => !b.IsExamined && !b.IsAbsent),
                    Absent = g.Count(b => b.IsAbsent)
                })
                .OrderBy(s => s.Date);

            return summaries.ToList();
        }

        /// <summary>
        /// Gets patient demographics statistics.
        /// </summary>
        public async Task<PatientDemographicsDto> GetPatientDemographicsAsync(CancellationToken cancellationToken = default)
        {
            // Patients without a gender are counted under "Unknown"; the grouping runs in the
            // database, so each key is unique when turned into a dictionary.
            var genderDistribution = await _context.Patients.AsNoTracking()
                .GroupBy(p => p.Gender != null ? p.Gender.Name : "Unknown")
                .Select(g => new { Gender = g.Key, Count = g.Count() })
                .ToListAsync(cancellationToken);

            var bloodTypeDistribution = await _context.Patients.AsNoTracking()
                .GroupBy(p => p.BloodType != null ? p.BloodType.Name : "Unknown")
                .Select(g => new { BloodType = g.Key, Count = g.Count() })
                .ToListAsync(cancellationToken);

            // Only birth dates are fetched, because GetAgeGroup is a C# method and the bucketing
            // has to run in memory.
            var ages = await _context.Patients.AsNoTracking().Select(p => p.BirthDate).ToListAsync(cancellationToken);
            var ageGroupDistribution = ages
                .GroupBy(GetAgeGroup)
                .ToDictionary(g => g.Key, g => g.Count());

            return new PatientDemographicsDto
            {
                GenderDistribution = genderDistribution.ToDictionary(g => g.Gender, g => g.Count),
                BloodTypeDistribution = bloodTypeDistribution.ToDictionary(g => g.BloodType, g => g.Count),
                AgeGroupDistribution = ageGroupDistribution
            };
        }

        /// <summary>
        /// Age is the year difference, reduced by one when this year's birthday is still ahead. For
        /// example, a year difference of 24 with the birthday later in the year than today gives
        /// 23, which falls in "30-44"? No: 23 falls in "18-29". Bounds are exclusive upper limits,
        /// so 17 maps to "0-17" and 18 to "18-29"; a future birth date gives a negative age and
        /// lands in "0-17".
        /// </summary>
        private static string GetAgeGroup(DateTime birthDate)
        {
            var today = DateTime.Today;
            var age = today.Year - birthDate.Year;
            if (birthDate > today.AddYears(-age)) age--;

            return age switch
            {
                < 18 => "0-17",
                < 30 => "18-29",
                < 45 => "30-44",
                < 60 => "45-59",
                _ => "60+"
            };
        }

        /// <summary>
        /// Gets examination trends over time.
        /// </summary>
        public async Task<IEnumerable<ExaminationTrendDto>> GetExaminationTrendsAsync(
            int days = 30,
            CancellationToken cancellationToken = default)
        {
            // With days = 30 the window covers 30 days ago through the end of today, giving 31
            // calendar days; endDate is an exclusive midnight bound.
            var startDate = DateTime.Today.AddDays(-days);
            var endDate = DateTime.Today.AddDays(1);

            var trends = await _context.Examinations.AsNoTracking()
                .Where(e => e.Date >= startDate && e.Date < endDate)
                .GroupBy(e => e.Date.Date)
                .Select(g => new { Date = g.Key, Count = g.Count() })
                .ToDictionaryAsync(x => x.Date, x => x.Count, cancellationToken);

            // Every day in the window gets an entry, with 0 for days without examinations. Lookups
            // match because both the dictionary keys and startDate.AddDays(i) are midnight values.
            var result = new List<ExaminationTrendDto>(days + 1);
            for (int i = 0; i <= days; i++)
            {
                var date = startDate.AddDays(i);
                result.Add(new ExaminationTrendDto
                {
                    Date = date,
                    Count = trends.GetValueOrDefault(date, 0)
                });
            }
            return result;
        }
    }
}
