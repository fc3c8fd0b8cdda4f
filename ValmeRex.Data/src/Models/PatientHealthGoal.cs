/*
 * Tracks a health goal set for a patient, with type, target and current values in a unit, start
 * and target dates, status, a progress percentage and the progress entries recorded against it.
 */
namespace ValmeRex.Data.Models
{
    public class PatientHealthGoal : BaseEntity
    {
        public Guid PatientId { get; set; }
        public string? GoalName { get; set; }
        public string GoalType { get; set; } = string.Empty;
        public string? Description { get; set; }
        public decimal? TargetValue { get; set; }
        public decimal? CurrentValue { get; set; }
        public string? Unit { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? TargetDate { get; set; }
        public HealthGoalStatus Status { get; set; }
        /// <summary>
        /// Stored, not computed here from TargetValue and CurrentValue.
        /// </summary>
        public decimal ProgressPercentage { get; set; }
        public string? Notes { get; set; }
        public Guid? SetByEmployeeId { get; set; }

        public Patient Patient { get; set; } = null!;
        public Employee? SetByEmployee { get; set; }
        public ICollection<HealthGoalProgress> ProgressEntries { get; set; } = new List<HealthGoalProgress>();
    }
}
