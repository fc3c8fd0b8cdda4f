namespace ValmeRex.Data.Models;

/// <summary>
/// One shift of an employee on ShiftDate, StartTime to EndTime, optionally at a booking resource.
/// </summary>
public class StaffSchedule : BaseEntity
{
    public Guid EmployeeId { get; set; }
    public virtual Employee Employee { get; set; } = null!;
    public DateTime ShiftDate { get; set; }
    public TimeSpan StartTime { get; set; }
    public TimeSpan EndTime { get; set; }
    public ShiftType ShiftType { get; set; }
    public StaffScheduleStatus Status { get; set; }
    public Guid? ResourceId { get; set; }
    public virtual BookingResource? Resource { get; set; }
    public string? Notes { get; set; }
    public double? BreakMinutes { get; set; }
}
