/*
 * Records a suspected duplicate pair of patients with a confidence score and the fields that
 * matched. It then records the outcome: status, resolution and merge dates, who merged, which
 * patient survives and which is retired. JSON text holds the field choices and the entities
 * migrated.
 */
namespace ValmeRex.Data.Models;

public class DuplicatePatientCandidate : BaseEntity
{
    public Guid PatientAId { get; set; }
    public Guid PatientBId { get; set; }
    public double ConfidenceScore { get; set; }
    public string? MatchingFields { get; set; }
    public DuplicateDetectionStatus Status { get; set; }
    public DateTime DetectedDate { get; set; }
    public DateTime? ResolvedDate { get; set; }
    public DateTime? MergedDate { get; set; }
    public Guid? MergedByEmployeeId { get; set; }
    /// <summary>
    /// SurvivorPatientId and RetiredPatientId are nullable, and only the survivor has a navigation
    /// property.
    /// </summary>
    public Guid? SurvivorPatientId { get; set; }
    public Guid? RetiredPatientId { get; set; }
    public string? FieldResolutionsJson { get; set; }
    public string? EntitiesMigratedJson { get; set; }

    public virtual Patient? PatientA { get; set; }
    public virtual Patient? PatientB { get; set; }
    public virtual Patient? SurvivorPatient { get; set; }
    public virtual Employee? MergedByEmployee { get; set; }
}
