/*
 * A named pathway for a condition, with steps as JSON and an estimated duration in days.
 */
namespace ValmeRex.Data.Models;

public class ClinicalPathway : NamedEntity
{
    public string? Condition { get; set; }
    public string? Description { get; set; }
    public bool IsActive { get; set; }
    public string? StepsJson { get; set; }
    public int EstimatedDurationDays { get; set; }
}
