/*
 * Holds patient satisfaction surveys: the stored survey with the patient's name, the input used to
 * record one, and the statistics built over many. In the statistics, the three NPS bucket counts
 * feed the computed NpsPercentage, and the monthly trend is one SurveyTrendDto per month.
 */
namespace ValmeRex.Services.DTOs;

public class SatisfactionSurveyDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public Guid? ExaminationId { get; set; }
    public DateTime SurveyDate { get; set; }
    public int OverallRating { get; set; }
    public int? NpsScore { get; set; }
    public int? WaitTimeRating { get; set; }
    public int? StaffFriendlinessRating { get; set; }
    public int? CleanllinessRating { get; set; }
    public int? DoctorRating { get; set; }
    public int? OverallExperienceRating { get; set; }
    public string? Comments { get; set; }
    public string? ImprovementSuggestions { get; set; }
    public bool CanContact { get; set; }
}

public class SatisfactionSurveyCreateDto
{
    public Guid PatientId { get; set; }
    public Guid? ExaminationId { get; set; }
    public int OverallRating { get; set; }
    /// <summary>0 to 10, when given.</summary>
    public int? NpsScore { get; set; }
    public int? WaitTimeRating { get; set; }
    public int? StaffFriendlinessRating { get; set; }
    public int? CleanllinessRating { get; set; }
    public int? DoctorRating { get; set; }
    public int? OverallExperienceRating { get; set; }
    public string? Comments { get; set; }
    public string? ImprovementSuggestions { get; set; }
    public bool CanContact { get; set; }
}

/// <summary>
/// NPS buckets: promoters 9-10, passives 7-8, detractors 0-6.
/// </summary>
public class SatisfactionStatisticsDto
{
    public int TotalSurveys { get; set; }
    public double AverageOverallRating { get; set; }
    public double AverageNps { get; set; }
    public int Promoters { get; set; }
    public int Passives { get; set; }
    public int Detractors { get; set; }

    /// <summary>
    /// Net promoter score: the share of promoters less the share of detractors, in percent of the
    /// surveys with an NPS answer; 0 when there are none.
    /// </summary>
    public double NpsPercentage
    {
        // The value is computed on every read from the three bucket counts, so it always follows
        // them and cannot be set.
        get
        {
            // The base is the sum of the three buckets, not TotalSurveys.
            var answered = Promoters + Passives + Detractors;
            // Multiplying by 100.0 makes the division floating-point. For example, 6 promoters, 2
            // passives and 2 detractors give (6 - 2) * 100.0 / 10 = 40. The result runs from -100
            // when all answers are detractors to 100 when all are promoters.
            return answered == 0 ? 0 : (Promoters - Detractors) * 100.0 / answered;
        }
    }
    /// <summary>
    /// Keyed by category name; it starts empty rather than null.
    /// </summary>
    public Dictionary<string, double> CategoryAverages { get; set; } = new();
    /// <summary>
    /// Starts empty rather than null, so callers can add months without a null check.
    /// </summary>
    public List<SurveyTrendDto> MonthlyTrend { get; set; } = new();
}

public class SurveyTrendDto
{
    /// <summary>"yyyy-MM".</summary>
    public string Month { get; set; } = string.Empty;
    public double AverageRating { get; set; }
    public int Count { get; set; }
}
