/*
 * Describes one day's booking report for a clinic. It holds totals by state and a list of
 * bookings, each with a queue number, patient code, name, phone and a string status.
 */
namespace ValmeRex.Services.DTOs;

public class DailyBookingReportDto
{
    public DateTime ReportDate { get; set; }
    public string ClinicName { get; set; } = string.Empty;
    public int TotalBookings { get; set; }
    public int CompletedCount { get; set; }
    public int PendingCount { get; set; }
    public int AbsentCount { get; set; }
    public List<DailyBookingItemDto> Bookings { get; set; } = new();
}

public class DailyBookingItemDto
{
    public int QueueNumber { get; set; }
    public string PatientCode { get; set; } = string.Empty;
    public string PatientName { get; set; } = string.Empty;
    public string? PatientPhone { get; set; }
    public string Status { get; set; } = string.Empty;
}
