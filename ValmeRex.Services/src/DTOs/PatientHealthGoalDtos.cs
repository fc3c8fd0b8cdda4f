/*
 * PatientHealthGoalDto reads back a health goal with its target and current values, unit, dates,
 * status and progress entries. PatientHealthGoalCreateUpdateDto sends the goal's own fields with
 * an optional Id.
 */
namespace ValmeRex.Services.DTOs;

public class PatientHealthGoalDto
{
    public decimal? CurrentValue { get; set; }
    public string? Description { get; set; }
    public string GoalName { get; set; } = string.Empty;
    public string GoalType { get; set; } = string.Empty;
    public Guid Id { get; set; }
    public string? Notes { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    /// <summary>
    /// ProgressCount and ProgressPercentage are stored fields; this class does not compute them
    /// from ProgressEntries.
    /// </summary>
    public int ProgressCount { get; set; }
    public List<HealthGoalProgressDto> ProgressEntries { get; set; } = new();
    public decimal ProgressPercentage { get; set; }
    public string? SetByEmployeeName { get; set; }
    public DateTime StartDate { get; set; }
    public string Status { get; set; } = string.Empty;
    public DateTime? TargetDate { get; set; }
    /// <summary>
    /// TargetValue and CurrentValue are nullable, so a goal may have no numeric target.
    /// </summary>
    public decimal? TargetValue { get; set; }
    public string Unit { get; set; } = string.Empty;
}

/// <summary>
/// Carries no GoalType, Status or StartDate; those appear only on the read side.
/// </summary>
public class PatientHealthGoalCreateUpdateDto
{
    public string? Description { get; set; }
    public string GoalName { get; set; } = string.Empty;
    public Guid? Id { get; set; }
    public string? Notes { get; set; }
    public Guid PatientId { get; set; }
    public DateTime? TargetDate { get; set; }
    public decimal? TargetValue { get; set; }
    public string Unit { get; set; } = string.Empty;
}
