/*
 * A scheduled appointment reminder with its channel, status and message, and the clinic's reminder
 * settings, as plain data holders.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class AppointmentReminderDto
{
    public Guid Id { get; set; }
    public Guid? BookingId { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public ReminderChannel Channel { get; set; }
    public ReminderStatus Status { get; set; }
    /// <summary>
    /// ChannelName and StatusName are read-only and recomputed from the enums on every read. Each
    /// gives the member name, or the number for a value with no named member, and neither can be
    /// set.
    /// </summary>
    public string ChannelName => Channel.ToString();
    public string StatusName => Status.ToString();
    public DateTime ScheduledSendTime { get; set; }
    public DateTime? SentAt { get; set; }
    public string? MessageText { get; set; }
    public string? FailureReason { get; set; }
}

public class AppointmentReminderSettingsDto
{
    public bool EnableSms { get; set; }
    public bool EnableEmail { get; set; }
    /// <summary>
    /// Both hour offsets are plain ints with no range enforced here, and both are 0 until set.
    /// </summary>
    public int ReminderHoursBefore { get; set; }
    public int SecondReminderHoursBefore { get; set; }
    public string SmsTemplate { get; set; } = string.Empty;
    public string EmailTemplate { get; set; } = string.Empty;
    public string SmsProvider { get; set; } = string.Empty;
}
