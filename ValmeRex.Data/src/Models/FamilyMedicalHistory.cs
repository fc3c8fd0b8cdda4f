/*
 * Records one condition in a patient's relative: relationship, name, sex, condition code and name,
 * and age at onset. It also holds the outcome, death details and the employee who recorded it.
 */
namespace ValmeRex.Data.Models;

public class FamilyMedicalHistory : BaseEntity
{
    public Guid PatientId { get; set; }
    public string? Relationship { get; set; }
    public string? RelativeName { get; set; }
    public string? RelativeSex { get; set; }
    /// <summary>
    /// ConditionCode is the only non-nullable text field and starts empty.
    /// </summary>
    public string ConditionCode { get; set; } = string.Empty;
    public string? ConditionName { get; set; }
    public int? RelativeAgeAtOnset { get; set; }
    public string? Outcome { get; set; }
    /// <summary>
    /// AgeAtDeath and CauseOfDeath are nullable and sit beside the IsDeceased flag.
    /// </summary>
    public bool IsDeceased { get; set; }
    public int? AgeAtDeath { get; set; }
    public string? CauseOfDeath { get; set; }
    public Guid? RecordedByEmployeeId { get; set; }
    public string? Notes { get; set; }

    public virtual Patient? Patient { get; set; }
    public virtual Employee? RecordedByEmployee { get; set; }
}
