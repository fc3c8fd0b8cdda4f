/*
 * A reminder tied to a booking and a patient, tracking channel, type, scheduled time, send status
 * and failure reason.
 */
namespace ValmeRex.Data.Models;

public class AppointmentReminder : BaseEntity
{
    public Booking Booking { get; set; } = null!;
    public DateTime ScheduledSendTime { get; set; }
    public ReminderStatus Status { get; set; }
    public Guid BookingId { get; set; }
    public Guid PatientId { get; set; }
    public ReminderType Type { get; set; }
    public ReminderChannel Channel { get; set; }
    public DateTime ScheduledTime { get; set; }
    public string? MessageText { get; set; }
    public DateTime? SentAt { get; set; }
    public string? Message { get; set; }
    public string? FailureReason { get; set; }
    /// <summary>
    /// ScheduledTime, ScheduledSendTime, Message, MessageText, IsSent and SentAt are independent
    /// properties, and nothing here derives one from another.
    /// </summary>
    public bool IsSent { get; set; }
}
