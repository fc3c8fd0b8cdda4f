/*
 * Logs a break-glass access by a user to a patient, with its reason, justification, revocation
 * time and later review.
 */
namespace ValmeRex.Data.Models;

public class BreakGlassAccess : BaseEntity
{
    public string? Justification { get; set; }
    public DateTime AccessTime { get; set; }
    public DateTime? RevokedTime { get; set; }
    public bool IsReviewed { get; set; }
    public string? ReviewNotes { get; set; }
    public Patient Patient { get; set; } = null!;
    public Guid PatientId { get; set; }
    /// <summary>
    /// Reason is an enum, while Justification holds free text.
    /// </summary>
    public BreakGlassReason Reason { get; set; }
    public DateTime? ReviewedDate { get; set; }
    public Guid UserId { get; set; }
}
