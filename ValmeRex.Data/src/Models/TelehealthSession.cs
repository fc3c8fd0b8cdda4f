/*
 * A video session for a patient, optionally with an employee and a booking, tracking status,
 * meeting id and URL, times and a rating.
 */
namespace ValmeRex.Data.Models;

public class TelehealthSession : BaseEntity
{
    public Guid? BookingId { get; set; }
    public Guid PatientId { get; set; }
    public virtual Patient Patient { get; set; } = null!;
    public Guid? EmployeeId { get; set; }
    public virtual Employee? Employee { get; set; }

    public TelehealthStatus Status { get; set; }
    public string MeetingId { get; set; } = string.Empty;
    public string? MeetingUrl { get; set; }
    public string? Provider { get; set; }
    public DateTime? StartedAt { get; set; }
    public DateTime? EndedAt { get; set; }
    /// <summary>
    /// DurationMinutes is stored apart from StartedAt and EndedAt, and nothing here derives it from
    /// them.
    /// </summary>
    public int? DurationMinutes { get; set; }
    public string? Notes { get; set; }
    public int? QualityRating { get; set; }
}
