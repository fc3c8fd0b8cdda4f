/*
 * Planned course of sessions for one patient, with total and completed counts, a frequency rule
 * stored as JSON text, and the bookings and recurring rules linked to it.
 */
namespace ValmeRex.Data.Models;

public class TreatmentSeries : BaseEntity
{
    public Guid PatientId { get; set; }
    public virtual Patient Patient { get; set; } = null!;

    public string Name { get; set; } = string.Empty;
    public int TotalSessions { get; set; }
    /// <summary>
    /// This class does not keep CompletedSessions at or below TotalSessions, nor update it from
    /// Bookings.
    /// </summary>
    public int CompletedSessions { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime? EndDate { get; set; }

    /// <summary>JSON blob describing the frequency rule, e.g. {"dayOfWeek":"Tuesday","startTime":"13:00","endTime":"14:00"}</summary>
    public string? FrequencyJson { get; set; }

    public TreatmentSeriesStatus Status { get; set; }
    public string? Notes { get; set; }

    public virtual ICollection<Booking> Bookings { get; set; } = new List<Booking>();
    public virtual ICollection<RecurringBookingRule> RecurringRules { get; set; } = new List<RecurringBookingRule>();
}
