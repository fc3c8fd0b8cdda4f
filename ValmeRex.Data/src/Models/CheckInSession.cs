/*
 * A patient's check-in, optionally tied to a booking, tracking a code, status, queue position,
 * timing and four verification flags.
 */
namespace ValmeRex.Data.Models;

public class CheckInSession : BaseEntity
{
    public Guid? BookingId { get; set; }
    public Guid PatientId { get; set; }
    public CheckInStatus Status { get; set; }
    public DateTime CheckInTime { get; set; }
    public bool DemographicsConfirmed { get; set; }
    public bool ConsentVerified { get; set; }
    public bool QuestionnaireCompleted { get; set; }
    public bool InsuranceVerified { get; set; }
    public string? Notes { get; set; }
    public Patient Patient { get; set; } = null!;
    public string CheckInCode { get; set; } = string.Empty;
    /// <summary>
    /// CalledTime and CompletedTime are nullable and stay null until assigned.
    /// </summary>
    public DateTime? CalledTime { get; set; }
    public DateTime? CompletedTime { get; set; }
    /// <summary>
    /// Nullable, so a session need not hold a queue position.
    /// </summary>
    public int? QueuePosition { get; set; }
}
