/*
 * A rule for repeating a patient's appointments, with an optional employee and service, a pattern
 * with an interval, a preferred day and time, and limits.
 */
namespace ValmeRex.Data.Models;

public class RecurringAppointment : BaseEntity
{
    public Guid PatientId { get; set; }
    public virtual Patient Patient { get; set; } = null!;
    public Guid? EmployeeId { get; set; }
    public virtual Employee? Employee { get; set; }
    public Guid? MedicalServiceId { get; set; }
    public virtual MedicalService? MedicalService { get; set; }

    public string? Title { get; set; }
    public RecurrencePattern Pattern { get; set; }
    public int IntervalValue { get; set; }
    public DayOfWeek? PreferredDayOfWeek { get; set; }
    public TimeSpan? PreferredTime { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    /// <summary>
    /// OccurrencesGenerated is a stored counter next to the optional MaxOccurrences, and nothing
    /// here enforces the bound.
    /// </summary>
    public int? MaxOccurrences { get; set; }
    public int OccurrencesGenerated { get; set; }
    public RecurringAppointmentStatus Status { get; set; }
    public string? Notes { get; set; }
}
