/*
 * Holds dashboard figures: overall and monthly patient and examination counts, today's booking
 * counts by state, and a per-day examination count for trends.
 */
namespace ValmeRex.Services.DTOs;

public class DashboardStatsDto
{
    public int TotalPatients { get; set; }
    public int TotalMedications { get; set; }
    public int NewPatientsThisMonth { get; set; }
    public int ExaminationsThisMonth { get; set; }
    public int TotalBookingsToday { get; set; }
    public int CompletedExaminationsToday { get; set; }
    public int PendingBookingsToday { get; set; }
    public int AbsentBookingsToday { get; set; }
}

public class ExaminationTrendDto
{
    public DateTime Date { get; set; }
    public int Count { get; set; }
}
