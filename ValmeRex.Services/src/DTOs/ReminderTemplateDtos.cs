/*
 * Reminder templates in read and input shapes; only the read shape has ChannelName, computed from
 * Channel.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

/// <summary>
/// An appointment reminder sent HoursBeforeAppointment hours ahead through Channel.
/// </summary>
public class ReminderTemplateDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public ReminderChannel Channel { get; set; }
    public string ChannelName => Channel.ToString();
    public string TemplateText { get; set; } = string.Empty;
    /// <summary>
    /// Whole hours only, because it is an int.
    /// </summary>
    public int HoursBeforeAppointment { get; set; }
    public bool IsActive { get; set; }
}

public class ReminderTemplateCreateUpdateDto
{
    public Guid? Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public ReminderChannel Channel { get; set; }
    public string TemplateText { get; set; } = string.Empty;
    public int HoursBeforeAppointment { get; set; }
    /// <summary>
    /// Has no default, so it starts false unless the caller sets it.
    /// </summary>
    public bool IsActive { get; set; }
}
