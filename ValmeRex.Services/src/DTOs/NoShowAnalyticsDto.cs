/*
 * Aggregates missed appointments: a count and a rate over all appointments, plus counts keyed by
 * weekday, month and patient.
 */
namespace ValmeRex.Services.DTOs;

public class NoShowAnalyticsDto
{
    public int NoShowCount { get; set; }
    /// <summary>
    /// NoShowRate is stored as given; this class does not compute it from NoShowCount and
    /// TotalAppointments.
    /// </summary>
    public decimal NoShowRate { get; set; }
    public Dictionary<string, int> NoShowsByDayOfWeek { get; set; } = new();
    public Dictionary<string, int> NoShowsByMonth { get; set; } = new();
    public Dictionary<string, int> TopNoShowPatients { get; set; } = new();
    public int TotalAppointments { get; set; }
}
