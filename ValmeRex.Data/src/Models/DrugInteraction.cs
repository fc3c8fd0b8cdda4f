/*
 * Describes an interaction between two medications, holding both IDs and both names plus severity
 * and clinical guidance text.
 */
namespace ValmeRex.Data.Models;

public class DrugInteraction : BaseEntity
{
    /// <summary>
    /// Medication1 and Medication2 pair with these IDs, and the drug names are stored alongside
    /// them.
    /// </summary>
    public Guid MedicationId1 { get; set; }
    public Guid MedicationId2 { get; set; }
    public string Drug1Name { get; set; } = string.Empty;
    public string Drug2Name { get; set; } = string.Empty;
    /// <summary>
    /// Severity is free text and starts empty.
    /// </summary>
    public string Severity { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? ClinicalEffect { get; set; }
    public string? ManagementAction { get; set; }
    public string? Recommendation { get; set; }

    public virtual Medication? Medication1 { get; set; }
    public virtual Medication? Medication2 { get; set; }
}
