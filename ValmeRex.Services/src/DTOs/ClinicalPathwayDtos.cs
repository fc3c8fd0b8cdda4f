/*
 * Defines clinical pathways for editing and for display. Both carry the same fields, and the
 * pathway's steps are held as a raw JSON string that nothing here parses.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ClinicalPathwayCreateUpdateDto
{
    public Guid? Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Condition { get; set; }
    public string? Description { get; set; }
    public bool IsActive { get; set; }
    public string? StepsJson { get; set; }
    /// <summary>
    /// A plain integer with no range enforced here, and it reads as 0 when unset.
    /// </summary>
    public int EstimatedDurationDays { get; set; }
}

public class ClinicalPathwayDto
{
    public string Name { get; set; } = string.Empty;
    public string? Condition { get; set; }
    public string? Description { get; set; }
    public Guid Id { get; set; }
    public string? StepsJson { get; set; }
    public int EstimatedDurationDays { get; set; }
    public bool IsActive { get; set; }
}
