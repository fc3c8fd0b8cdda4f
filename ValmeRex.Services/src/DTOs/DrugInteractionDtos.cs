/*
 * Describes interactions between two drugs and the result of checking a set of drugs. Each
 * interaction names its drugs as free text, as medication ids with optional names, and as checked
 * and other drug names. There are two result shapes. One pairs the interactions with
 * AllergyAlertDto entries. The other adds a separate conflict flag and PatientAllergyDto entries.
 * The flags are plain properties, set apart from their lists.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class DrugInteractionDto
{
    public Guid? Id { get; set; }
    public string Drug1Name { get; set; } = string.Empty;
    public string Drug2Name { get; set; } = string.Empty;
    public InteractionSeverity Severity { get; set; }
    public string? Description { get; set; }
    public string? ClinicalEffect { get; set; }
    public string? ManagementAction { get; set; }
    public Guid MedicationId1 { get; set; }
    public string? MedicationName1 { get; set; }
    public Guid MedicationId2 { get; set; }
    public string? MedicationName2 { get; set; }
    public string? Recommendation { get; set; }
    public string? CheckedDrugName { get; set; }
    public string? OtherDrugName { get; set; }
    /// <summary>
    /// Computed from Severity on every read, giving the InteractionSeverity member's name.
    /// </summary>
    public string SeverityName => Severity.ToString();
}

public class DrugInteractionCheckResultDto
{
    public bool HasInteractions { get; set; }
    public List<DrugInteractionDto> Interactions { get; set; } = new();
    public List<AllergyAlertDto> AllergyAlerts { get; set; } = new();
}

public class DrugInteractionCheckResult
{
    public bool HasInteractions { get; set; }
    public List<DrugInteractionDto> Interactions { get; set; } = new();
    public bool HasAllergyConflicts { get; set; }
    public List<PatientAllergyDto> AllergyConflicts { get; set; } = new();
}
