/*
 * A reminder text template for one channel, with the number of hours before an appointment it
 * targets. IsActive starts true.
 */
namespace ValmeRex.Data.Models;

public class ReminderTemplate : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public ReminderChannel Channel { get; set; }
    public string TemplateText { get; set; } = string.Empty;
    public int HoursBeforeAppointment { get; set; }
    public bool IsActive { get; set; } = true;
}
