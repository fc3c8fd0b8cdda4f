/*
 * One condition recorded for a patient's relative: the relationship, optional relative details,
 * age at onset, death status with age and cause, the condition name and code, and the outcome. The
 * recording employee is optional.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class FamilyMedicalHistoryDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid? RecordedByEmployeeId { get; set; }
    public string? RecordedByName { get; set; }
    public string Relationship { get; set; } = string.Empty;
    public string? RelativeName { get; set; }
    public string? RelativeSex { get; set; }
    public int? RelativeAgeAtOnset { get; set; }
    public bool IsDeceased { get; set; }
    public int? AgeAtDeath { get; set; }
    public string? CauseOfDeath { get; set; }
    public string ConditionName { get; set; } = string.Empty;
    public string? ConditionCode { get; set; }
    public string? Outcome { get; set; }
    public string? Notes { get; set; }
}
