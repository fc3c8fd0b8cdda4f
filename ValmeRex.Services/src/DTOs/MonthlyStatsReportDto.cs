/*
 * Holds one clinic's figures for a single month. These are totals, the top diagnoses and
 * medications as name-to-count maps, and one MonthlyStatsDayDto per listed day.
 */
namespace ValmeRex.Services.DTOs;

public class MonthlyStatsReportDto
{
    public string ClinicName { get; set; } = string.Empty;
    public int Year { get; set; }
    /// <summary>
    /// Month and MonthName are set independently, and nothing in this class keeps them in step.
    /// </summary>
    public int Month { get; set; }
    public string MonthName { get; set; } = string.Empty;
    public int TotalPatients { get; set; }
    public int NewPatients { get; set; }
    public int TotalBookings { get; set; }
    public int TotalExaminations { get; set; }
    public int AbsentCount { get; set; }
    /// <summary>
    /// TopDiagnoses, TopMedications and DailyStats start empty, never null.
    /// </summary>
    public Dictionary<string, int> TopDiagnoses { get; set; } = new();
    public Dictionary<string, int> TopMedications { get; set; } = new();
    public List<MonthlyStatsDayDto> DailyStats { get; set; } = new();
}

/// <summary>
/// Holds one day's counts within the month.
/// </summary>
public class MonthlyStatsDayDto
{
    public DateTime Date { get; set; }
    public int Bookings { get; set; }
    public int Examinations { get; set; }
    public int NewPatients { get; set; }
}
