/*
 * Holds telehealth video sessions: the stored session with patient, clinician, timing, status,
 * meeting link and a quality rating, and the smaller input that opens one. The input carries only
 * who and which booking or provider; timing, status and meeting link are absent from it.
 */
namespace ValmeRex.Services.DTOs;

public class TelehealthSessionDto
{
    public Guid Id { get; set; }
    public Guid? BookingId { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid? EmployeeId { get; set; }
    public string? EmployeeName { get; set; }
    public DateTime? StartedAt { get; set; }
    public DateTime? EndedAt { get; set; }
    /// <summary>
    /// Stored separately, not computed from StartedAt and EndedAt in this class.
    /// </summary>
    public int? DurationMinutes { get; set; }
    /// <summary>TelehealthStatus member name.</summary>
    public string Status { get; set; } = string.Empty;
    public string? MeetingUrl { get; set; }
    public string? Provider { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// Nullable, since a session may have no rating.
    /// </summary>
    public int? QualityRating { get; set; }
}

public class TelehealthSessionCreateDto
{
    public Guid PatientId { get; set; }
    public Guid? BookingId { get; set; }
    public Guid? EmployeeId { get; set; }
    /// <summary>Null means "WebRTC".</summary>
    public string? Provider { get; set; }
}
