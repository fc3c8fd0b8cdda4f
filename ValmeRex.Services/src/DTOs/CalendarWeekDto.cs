using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

/// <summary>
/// A week of calendar days between WeekStart and WeekEnd, with a total appointment count.
/// </summary>
public class CalendarWeekDto
{
    public DateTime WeekStart { get; set; }
    public DateTime WeekEnd { get; set; }
    public List<CalendarDayDto> Days { get; set; } = new();
    public int TotalAppointments { get; set; }
}
