/*
 * Reads, creates, deletes and summarizes patient satisfaction surveys through an injected EF Core
 * context, and returns each outcome as an OperationResult. The list and create paths load the
 * related Patient so that MapSurvey can fill in the patient name. The statistics path skips that
 * include because it only aggregates survey columns. Every public method catches any exception,
 * cancellation included, and returns its message as a failure.
 */
using ValmeRex.Data.DbContext;
using ValmeRex.Data.Models;
using ValmeRex.Services.DTOs;
using ValmeRex.Services.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace ValmeRex.Services.Implementations;

public class SatisfactionSurveyService : ISatisfactionSurveyService
{
    private readonly ServerDbContext _context;

    public SatisfactionSurveyService(ServerDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Surveys come back newest first. An unknown patient id gives a successful empty list, not a
    /// failure.
    /// </summary>
    public async Task<OperationResult<IEnumerable<SatisfactionSurveyDto>>> GetSurveysByPatientAsync(
        Guid patientId, CancellationToken ct = default)
    {
        try
        {
            var surveys = await _context.Set<SatisfactionSurvey>()
                .Include(s => s.Patient)
                .Where(s => s.PatientId == patientId)
                .OrderByDescending(s => s.SurveyDate)
                .ToListAsync(ct);

            return OperationResult<IEnumerable<SatisfactionSurveyDto>>.Success(surveys.Select(MapSurvey));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<SatisfactionSurveyDto>>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Take runs after the descending sort, so the cap keeps the most recent surveys. For example,
    /// count 50 over 200 stored surveys returns the 50 latest.
    /// </summary>
    public async Task<OperationResult<IEnumerable<SatisfactionSurveyDto>>> GetRecentSurveysAsync(
        int count = 50, CancellationToken ct = default)
    {
        try
        {
            var surveys = await _context.Set<SatisfactionSurvey>()
                .Include(s => s.Patient)
                .OrderByDescending(s => s.SurveyDate)
                .Take(count)
                .ToListAsync(ct);

            return OperationResult<IEnumerable<SatisfactionSurveyDto>>.Success(surveys.Select(MapSurvey));
        }
        catch (Exception ex)
        {
            return OperationResult<IEnumerable<SatisfactionSurveyDto>>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<SatisfactionSurveyDto>> CreateSurveyAsync(
        SatisfactionSurveyCreateDto dto, CancellationToken ct = default)
    {
        try
        {
            // Validation happens before anything is added to the context, so a rejected request
            // leaves nothing pending. Only the overall rating and a supplied NPS score are
            // range-checked; the category ratings are stored as given.
            if (dto.OverallRating < 1 || dto.OverallRating > 5)
                return OperationResult<SatisfactionSurveyDto>.Failure("Overall rating must be between 1 and 5.");

            // NpsScore is optional: null passes, and only a present value must lie in 0–10.
            if (dto.NpsScore.HasValue && (dto.NpsScore < 0 || dto.NpsScore > 10))
                return OperationResult<SatisfactionSurveyDto>.Failure("NPS score must be between 0 and 10.");

            var survey = new SatisfactionSurvey
            {
                PatientId = dto.PatientId,
                ExaminationId = dto.ExaminationId,
                SurveyDate = DateTime.UtcNow,
                OverallRating = dto.OverallRating,
                NpsScore = dto.NpsScore,
                WaitTimeRating = dto.WaitTimeRating,
                StaffFriendlinessRating = dto.StaffFriendlinessRating,
                CleanllinessRating = dto.CleanllinessRating,
                DoctorRating = dto.DoctorRating,
                OverallExperienceRating = dto.OverallExperienceRating,
                Comments = dto.Comments,
                ImprovementSuggestions = dto.ImprovementSuggestions,
                CanContact = dto.CanContact,
            };

            _context.Set<SatisfactionSurvey>().Add(survey);
            await _context.SaveChangesAsync(ct);

            // The saved entity has no Patient loaded, so it is read again with Include to give
            // MapSurvey a patient name. FirstAsync throws if the row is absent, and the catch
            // below turns that into a failure.
            var created = await _context.Set<SatisfactionSurvey>()
                .Include(s => s.Patient)
                .FirstAsync(s => s.Id == survey.Id, ct);

            return OperationResult<SatisfactionSurveyDto>.Success(MapSurvey(created));
        }
        catch (Exception ex)
        {
            return OperationResult<SatisfactionSurveyDto>.Failure(ex.Message);
        }
    }

    public async Task<OperationResult> DeleteSurveyAsync(Guid id, CancellationToken ct = default)
    {
        try
        {
            // FindAsync returns an entity the context already tracks before querying the database.
            var survey = await _context.Set<SatisfactionSurvey>().FindAsync([id], ct);
            // A missing id gives a not-found error rather than a silent success.
            if (survey is null)
            {
                var notFound = new OperationResult();
                notFound.AddNotFoundError(nameof(SatisfactionSurvey));
                return notFound;
            }

            _context.Set<SatisfactionSurvey>().Remove(survey);
            await _context.SaveChangesAsync(ct);
            return OperationResult.Success();
        }
        catch (Exception ex)
        {
            return OperationResult.Failure(ex.Message);
        }
    }

    public async Task<OperationResult<SatisfactionStatisticsDto>> GetStatisticsAsync(
        DateTime? from = null, DateTime? to = null, CancellationToken ct = default)
    {
        try
        {
            var query = _context.Set<SatisfactionSurvey>().AsQueryable();

            if (from.HasValue)
                query = query.Where(s => s.SurveyDate >= from.Value);

            // The upper bound is compared inclusively against DateRanges.EndOfDay(to), not against
            // to itself. The lower bound uses from unchanged.
            if (to.HasValue)
                query = query.Where(s => s.SurveyDate <= DateRanges.EndOfDay(to.Value));

            // Only the date filter runs in the database. All aggregation below works in memory
            // over this list.
            var surveys = await query.ToListAsync(ct);

            // This guard is needed because Average throws on an empty sequence. With no surveys, a
            // default statistics object is returned.
            if (surveys.Count == 0)
                return OperationResult<SatisfactionStatisticsDto>.Success(new SatisfactionStatisticsDto());

            // NPS figures use only surveys that have a score. For example, scores 10, 9, 7 and 3
            // plus one null give Promoters 2, Passives 1, Detractors 1, AverageNps 7.25 and
            // TotalSurveys 5.
            var withNps = surveys.Where(s => s.NpsScore.HasValue).ToList();

            // DefaultIfEmpty(0) makes a category average 0 when no survey rated it, so 0 means "no
            // ratings" rather than a low score. The monthly trend groups by the calendar year and
            // month of SurveyDate and sorts them chronologically. Month is formatted with a
            // two-digit month, so month 3 becomes "03".
            var stats = new SatisfactionStatisticsDto
            {
                AverageOverallRating = surveys.Average(s => s.OverallRating),
                AverageNps = withNps.Count > 0 ? withNps.Average(s => s.NpsScore!.Value) : 0,
                TotalSurveys = surveys.Count,
                Promoters = withNps.Count(s => s.NpsScore >= 9),
                Passives = withNps.Count(s => s.NpsScore >= 7 && s.NpsScore <= 8),
                Detractors = withNps.Count(s => s.NpsScore <= 6),
                CategoryAverages = new Dictionary<string, double>
                {
                    ["Wait Time"] = surveys.Where(s => s.WaitTimeRating.HasValue).Select(s => (double)s.WaitTimeRating!.Value).DefaultIfEmpty(0).Average(),
                    ["Staff Friendliness"] = surveys.Where(s => s.StaffFriendlinessRating.HasValue).Select(s => (double)s.StaffFriendlinessRating!.Value).DefaultIfEmpty(0).Average(),
                    ["Cleanliness"] = surveys.Where(s => s.CleanllinessRating.HasValue).Select(s => (double)s.CleanllinessRating!.Value).DefaultIfEmpty(0).Average(),
                    ["Doctor"] = surveys.Where(s => s.DoctorRating.HasValue).Select(s => (double)s.DoctorRating!.Value).DefaultIfEmpty(0).Average(),
                    ["Overall Experience"] = surveys.Where(s => s.OverallExperienceRating.HasValue).Select(s => (double)s.OverallExperienceRating!.Value).DefaultIfEmpty(0).Average(),
                },
                MonthlyTrend = surveys
                    .GroupBy(s => new { s.SurveyDate.Year, s.SurveyDate.Month })
                    .OrderBy(g => g.Key.Year)
                    .ThenBy(g => g.Key.Month)
                    .Select(g => new SurveyTrendDto
                    {
                        Month = $"{g.Key.Year}-{g.Key.Month:D2}",
                        AverageRating = g.Average(s => s.OverallRating),
                        Count = g.Count(),
                    })
                    .ToList(),
            };

            return OperationResult<SatisfactionStatisticsDto>.Success(stats);
        }
        catch (Exception ex)
        {
            return OperationResult<SatisfactionStatisticsDto>.Failure(ex.Message);
        }
    }

    /// <summary>
    /// Patient is null when it was not included, and PatientName then falls back to an empty
    /// string. All other fields are copied one-to-one.
    /// </summary>
    private static SatisfactionSurveyDto MapSurvey(SatisfactionSurvey s) => new()
    {
        Id = s.Id,
        PatientId = s.PatientId,
        PatientName = s.Patient?.Name ?? "",
        ExaminationId = s.ExaminationId,
        SurveyDate = s.SurveyDate,
        OverallRating = s.OverallRating,
        NpsScore = s.NpsScore,
        WaitTimeRating = s.WaitTimeRating,
        StaffFriendlinessRating = s.StaffFriendlinessRating,
        CleanllinessRating = s.CleanllinessRating,
        DoctorRating = s.DoctorRating,
        OverallExperienceRating = s.OverallExperienceRating,
        Comments = s.Comments,
        ImprovementSuggestions = s.ImprovementSuggestions,
        CanContact = s.CanContact,
    };
}
