/*
 * One break-glass access to a patient record, with its reason, justification, access and
 * revocation times, and review state.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class BreakGlassAccessDto
{
    public string? Justification { get; set; }
    public DateTime AccessTime { get; set; }
    public DateTime? RevokedTime { get; set; }
    public bool IsReviewed { get; set; }
    public string? ReviewNotes { get; set; }
    public Guid Id { get; set; }
    public Guid UserId { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public BreakGlassReason Reason { get; set; }
    /// <summary>
    /// ReasonName is read-only and recomputed from Reason on every read.
    /// </summary>
    public string ReasonName => Reason.ToString();
}
