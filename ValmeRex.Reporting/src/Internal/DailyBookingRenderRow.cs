namespace ValmeRex.Reporting.Internal;

/// <summary>
/// Header row of the daily bookings report: the day and its booking counts.
/// </summary>
internal class DailyBookingRenderRow
{
    public DateTime ReportDate { get; set; }
    public int TotalBookings { get; set; }
    public int CompletedCount { get; set; }
    public int PendingCount { get; set; }
    public int AbsentCount { get; set; }
}
