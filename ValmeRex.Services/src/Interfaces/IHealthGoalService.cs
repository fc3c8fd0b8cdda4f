using ValmeRex.Services.DTOs;
using ValmeRex.Services.Remoting;

namespace ValmeRex.Services.Interfaces;

/// <summary>
/// Long-running health goals for a patient (e.g. lose weight, lower HbA1c),
/// plus a log of progress notes against each goal.
/// </summary>
[RemoteService(RemoteAccess.Clinical)]
public interface IHealthGoalService
{
    /// <summary>
    /// Lists all goals for a patient, newest first.
    /// </summary>
    Task<OperationResult<IEnumerable<PatientHealthGoalDto>>> GetPatientGoalsAsync(Guid patientId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a goal. The Id on the DTO is ignored and regenerated.
    ///
    /// Examples:
    ///   dto.PatientId   = patientGuid;
    ///   dto.Description = "Lower fasting blood sugar below 100 mg/dL";
    ///   dto.MetricName  = "Blood Sugar";
    ///   dto.TargetValue = 100m;
    ///   dto.TargetUnit  = "mg/dL";
    ///   dto.TargetDate  = new DateTime(2026, 12, 31);
    /// </summary>
    Task<OperationResult<PatientHealthGoalDto>> CreateGoalAsync(PatientHealthGoalDto dto, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates a goal (target, status, etc.). NotFound when missing.
    ///
    /// Examples:
    ///   // status workflow:
    ///   dto.Status      = "Active";
    ///   dto.Status      = "Achieved";
    ///   dto.Status      = "Cancelled";
    ///   dto.AchievedDate = DateTime.UtcNow;  // set when Status = "Achieved"
    /// </summary>
    Task<OperationResult<PatientHealthGoalDto>> UpdateGoalAsync(Guid id, PatientHealthGoalDto dto, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes a goal (its progress log too).
    /// </summary>
    Task<OperationResult> DeleteGoalAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Logs a progress note against a goal. RecordedAt defaults to now when zero.
    ///
    /// Examples:
    ///   dto.HealthGoalId = goal.Id;
    ///   dto.CurrentValue = 118m;
    ///   dto.Status       = goal.Status;  // optionally also mirrors status onto the goal
    ///   dto.Notes        = "Improved after dietary changes.";
    /// </summary>
    Task<OperationResult<HealthGoalProgressDto>> AddProgressAsync(HealthGoalProgressDto dto, CancellationToken cancellationToken = default);
}
