/*
 * One calendar day: its appointments plus totals by confirmed, pending, completed and absent
 * status. These totals are separate ints that nothing here derives from the list.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CalendarDayDto
{
    public int TotalAppointments { get; set; }
    public DateTime Date { get; set; }
    public int ConfirmedCount { get; set; }
    public int PendingCount { get; set; }
    public int CompletedCount { get; set; }
    public int AbsentCount { get; set; }
    public List<CalendarEventDto> Appointments { get; set; } = new();
}
