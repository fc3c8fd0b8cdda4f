/*
 * Settable row holding one month's counts for the statistics report header; Month is the number,
 * and MonthName is its display text, which the caller sets separately.
 */
namespace ValmeRex.Reporting.Internal;

/// <summary>
/// Header row of the monthly statistics report.
/// </summary>
internal class MonthlyStatsRenderRow
{
    public int Year { get; set; }
    public int Month { get; set; }
    public string MonthName { get; set; } = string.Empty;
    public int TotalPatients { get; set; }
    public int NewPatients { get; set; }
    public int TotalBookings { get; set; }
    public int TotalExaminations { get; set; }
    public int AbsentCount { get; set; }
}
