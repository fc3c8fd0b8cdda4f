/*
 * Logs one progress value toward a PatientHealthGoal on a date, with a flag for whether the
 * patient recorded it.
 */
namespace ValmeRex.Data.Models;

public class HealthGoalProgress : BaseEntity
{
    public Guid PatientHealthGoalId { get; set; }
    public decimal Value { get; set; }
    public DateTime RecordedDate { get; set; }
    public bool RecordedByPatient { get; set; }
    public string? Notes { get; set; }

    public virtual PatientHealthGoal? PatientHealthGoal { get; set; }
}
