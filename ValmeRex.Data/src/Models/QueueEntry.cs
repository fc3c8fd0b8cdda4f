/*
 * A patient's place in a queue, with its number, priority, assigned staff and room, and check-in,
 * call, start and end times.
 */
namespace ValmeRex.Data.Models;

public class QueueEntry : BaseEntity
{
    public Guid? BookingId { get; set; }
    public Guid PatientId { get; set; }
    public virtual Patient Patient { get; set; } = null!;

    public int QueueNumber { get; set; }
    /// <summary>
    /// CheckInTime is required, while CalledTime, StartTime and EndTime are nullable.
    /// </summary>
    public DateTime CheckInTime { get; set; }
    public DateTime? CalledTime { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }

    public QueueStatus Status { get; set; }
    public QueuePriority Priority { get; set; }
    public string? AssignedTo { get; set; }
    public string? Room { get; set; }
    public string? Notes { get; set; }
    public int? EstimatedWaitMinutes { get; set; }
}
