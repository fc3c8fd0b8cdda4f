/*
 * A therapy goal for a patient, optionally set in a specific session, with a target metric,
 * progress text, status and target date.
 */
namespace ValmeRex.Data.Models;

public class TherapyGoal : BaseEntity
{
    public Guid PatientId { get; set; }
    public virtual Patient Patient { get; set; } = null!;
    public Guid? TherapySessionId { get; set; }
    public virtual TherapySession? TherapySession { get; set; }

    public string Description { get; set; } = string.Empty;
    public string? TargetMetric { get; set; }
    public string? CurrentProgress { get; set; }
    public TherapyGoalStatus Status { get; set; }
    public DateTime? TargetDate { get; set; }
}
