using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class NoShowPredictionService : INoShowPredictionService
{
    public NoShowPredictionService(ClinicDbContext context) => _context = context;

    // A year of booking history is enough to tell a habitual no-show from a
    // one-off, and bookings a year old no longer reflect how a patient behaves
    private const int HistoryDays = 365;
    // Clinic-wide absence rate, counted as this many clinic-wide appointments:
    // a patient who has never been seen rests on the clinic rate, but ten
    // missed visits still outweigh it
    private const double Smoothing = 3;
    // Below this many observations a group is too small to hold an opinion,
    // and on its own it should neither raise nor lower the score
    private const int MinGroupSize = 20;
    private const double MediumRisk = 0.2;
    private const double HighRisk = 0.4;

    private readonly ClinicDbContext _context;

    /// <summary>Sorts a time of day into one of four bands: morning, early afternoon, late afternoon and evening</summary>
    private static int TimeBucket(DateTime time) => time.Hour < 12 ? 0 : time.Hour < 16 ? 1 : time.Hour < 20 ? 2 : 3;

    /// <summary>
    /// A year of bookings summarised into the rates the score is built from:
    /// the clinic-wide rate first, then the counts for each weekday and time band
    /// and which bookings each patient already missed.
    ///
    /// Read in full and scored in memory rather than grouped in the query
    /// </summary>
    private sealed class History
    {
        public History(List<PastBooking> clinic)
        {
            // With no history at all, the score falls back to a rate of 0.1.
            ClinicRate = clinic.Count == 0 ? 0.1 : (double)clinic.Count(b => b.IsAbsent) / clinic.Count;

            ByDay = clinic.GroupBy(b => b.Date.DayOfWeek)
                .ToDictionary(g => g.Key, g => (g.Count(), g.Count(b => b.IsAbsent)));

            // Bookings without a start time are left out of the time bands but still count toward
            // ByDay and ClinicRate.
            ByTime = clinic.Where(b => b.StartDate != null)
                .GroupBy(b => TimeBucket(b.StartDate!.Value))
                .ToDictionary(g => g.Key, g => (g.Count(), g.Count(b => b.IsAbsent)));

            ByPatient = clinic.ToLookup(b => b.PatientId);
        }

        /// <summary>Absence rate over the whole clinic, the starting point every group is measured against</summary>
        public double ClinicRate { get; }

        public Dictionary<DayOfWeek, (int Total, int Absent)> ByDay { get; }

        public Dictionary<int, (int Total, int Absent)> ByTime { get; }

        public ILookup<Guid, PastBooking> ByPatient { get; }
    }

    private sealed record PastBooking(Guid PatientId, DateTime Date, DateTime? StartDate, bool IsAbsent);

    /// <remarks>
    /// Reads only bookings with a known outcome (the reception ticked Absent or
    /// Examined)
    /// </remarks>
    private async Task<History> LoadHistoryAsync(CancellationToken cancellationToken)
    {
        var today = DateTime.Today;
        var from = today.AddDays(-HistoryDays);

        // Today is excluded, so bookings still open today never feed their own score.
        var past = await _context.Bookings.AsNoTracking()
            .Where(b => !b.IsDeleted && b.PatientId != null && b.Date >= from && b.Date < today &&
                        (b.IsAbsent || b.IsExamined))
            .Select(b => new PastBooking(b.PatientId.Value, b.Date, b.StartDate, b.IsAbsent))
            .ToListAsync(cancellationToken);

        return new History(past);
    }

    /// <summary>
    /// How far a group's rate sits from the clinic-wide one.
    /// A clinic with no recorded absences reads as 1, neither raising nor lowering the score
    /// </summary>
    private static double Ratio((int Total, int Absent) group, double clinicRate) =>
        clinicRate <= 0 ? 1 :
        Math.Clamp((double)group.Absent / group.Total / clinicRate, 0.5, 2);

    private static NoShowPredictionDto Score(History history, Patient patient, Booking? booking)
    {
        var factors = new List<string>();
        // A patient with no history gets an empty sequence from the lookup, not an error.
        var past = history.ByPatient[patient.Id].ToList();
        var missed = past.Count(v => v.IsAbsent);

        // Their own record first, smoothed toward the clinic-wide rate instead of
        // against zero: a brand-new patient was never seen missing, which is not
        // the same as being seen attending
        var rate = history.ClinicRate;
        // With a clinic rate of 0.1, a new patient scores (0 + 0.3) / 3 = 0.1, exactly the clinic
        // rate. Someone who missed 2 of 4 visits scores (2 + 0.3) / 7 ≈ 0.33.
        double probability = (missed + Smoothing * rate) / (past.Count + Smoothing);

        if (past.Count == 0)
            factors.Add("First visit");
        else if (missed > 0)
            factors.Add($"Missed {missed} of {past.Count} past visits");

        // How far each of this booking's weekday and time band sit from the clinic average,
        // dropped entirely when the group is too small to hold an opinion
        if (booking is not null)
        {
            if (history.ByDay.TryGetValue(booking.Date.DayOfWeek, out var day) && day.Total >= MinGroupSize)
            {
                var ratio = Ratio(day, rate);
                probability *= ratio;
                // Only a ratio of 1.2 or more is named as a factor. A ratio below 1 still lowers
                // the score, silently.
                if (ratio >= 1.2)
                    factors.Add("Missed more often on this weekday");
            }

            // A booking with no start time has no time band to weigh
            if (booking.StartDate is { } starts &&
                history.ByTime.TryGetValue(TimeBucket(starts), out var time) && time.Total >= MinGroupSize)
            {
                var ratio = Ratio(time, rate);
                probability *= ratio;
                if (ratio >= 1.2)
                    factors.Add("Missed more often at this time of day");
            }

            // A booking not yet confirmed
            if (booking.Confirmed != true)
            {
                probability *= 1.2;
                factors.Add("Not confirmed yet");
            }
        }

        // The multipliers can push the score past 1. For example, 0.5 × 2 × 2 × 1.2 = 2.4, so the
        // result is capped here.
        probability = Math.Min(0.95, probability);

        // Both thresholds are inclusive. These strings are matched by the Recommendation switch
        // and by the Low filter in GetHighRiskBookingsAsync.
        var level = probability >= HighRisk ? "High" : probability >= MediumRisk ? "Medium" : "Low";

        return new NoShowPredictionDto
        {
            PatientId = patient.Id,
            PatientName = patient.Name,
            PatientPhone = patient.Phone01,
            BookingId = booking?.Id,
            AppointmentTime = booking?.StartDate,
            NoShowProbability = Math.Round((decimal)probability, 3),
            RiskLevel = level,
            RiskFactors = factors,
            Recommendation = level switch
            {
                "High" => "Call to confirm the appointment",
                "Medium" => "Send a reminder the day before",
                _ => null
            }
        };
    }

    public async Task<OperationResult<NoShowPredictionDto>> PredictAsync(
        Guid patientId,
        Guid? bookingId = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var patient = await _context.Patients.AsNoTracking()
                .FirstOrDefaultAsync(p => p.Id == patientId, cancellationToken);
            if (patient is null)
                return OperationResult<NoShowPredictionDto>.Failure("Patient not found");

            // An id that matches no booking leaves booking null. The score then rests on the
            // patient's own record alone.
            var booking = bookingId is null ? null :
                await _context.Bookings.AsNoTracking().FirstOrDefaultAsync(b => b.Id == bookingId.Value, cancellationToken);

            return OperationResult<NoShowPredictionDto>.Success(Score(await LoadHistoryAsync(cancellationToken), patient, booking));
        }
        catch (Exception ex)
        {
            return OperationResult<NoShowPredictionDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<IEnumerable<NoShowPredictionDto>>> GetHighRiskBookingsAsync(
        DateTime date,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var bookings = await _context.Bookings.AsNoTracking()
                .Include(b => b.Patient)
                .Where(b => !b.IsDeleted && b.Date == date.Date && !b.IsAbsent && !b.IsExamined && b.PatientId != null)
                .ToListAsync(cancellationToken);

            // Returning early skips reading a full year of history.
            if (bookings.Count == 0)
                return OperationResult<IEnumerable<NoShowPredictionDto>>.Success([]);

            // One history for the whole day, each booking scored against it in memory
            var history = await LoadHistoryAsync(cancellationToken);

            return OperationResult<IEnumerable<NoShowPredictionDto>>.Success(
                bookings.Where(b => b.Patient is not null && !b.Patient.IsDeleted)
                        .Select(b => Score(history, b.Patient!, b))
                        .Where(p => p.RiskLevel != "Low")
                        .OrderByDescending(p => p.NoShowProbability)
                        .ToList());
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<NoShowPredictionDto>>.Failure(ex.Message);
        }
    }
}
