using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

/// <summary>
/// A month of calendar days with totals. Days starts empty, but StatsByStatus has no initializer
/// and stays null until assigned.
/// </summary>
public class CalendarMonthDto
{
    public int Year { get; set; }
    public int Month { get; set; }
    public string MonthName { get; set; } = string.Empty;
    public List<CalendarDayDto> Days { get; set; } = new();
    public int TotalAppointments { get; set; }
    public Dictionary<string, int> StatsByStatus { get; set; }
}
