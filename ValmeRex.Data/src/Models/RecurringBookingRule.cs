/*
 * Weekly booking rule for one patient: a day of the week and a time window, optionally on one
 * resource and tied to a treatment series.
 */
namespace ValmeRex.Data.Models;

public class RecurringBookingRule : BaseEntity
{
    public Guid PatientId { get; set; }
    public virtual Patient Patient { get; set; } = null!;

    public Guid? ResourceId { get; set; }
    public virtual BookingResource? Resource { get; set; }

    public DayOfWeek DayOfWeek { get; set; }
    public TimeSpan StartTime { get; set; }
    /// <summary>
    /// This class does not check that EndTime falls after StartTime.
    /// </summary>
    public TimeSpan EndTime { get; set; }
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// RepeatCount and RepeatUntil are both nullable, and this class neither requires one nor stops
    /// both being set.
    /// </summary>
    public int? RepeatCount { get; set; }
    public DateTime? RepeatUntil { get; set; }
    public Guid? TreatmentSeriesId { get; set; }
    public virtual TreatmentSeries? TreatmentSeries { get; set; }
}
