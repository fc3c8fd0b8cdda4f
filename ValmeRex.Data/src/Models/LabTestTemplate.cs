namespace ValmeRex.Data.Models;

/// <summary>
/// Defines a lab test catalogue entry: sample type, unit, general and sex-specific reference
/// ranges, preparation text, turnaround in hours and cost.
/// </summary>
public class LabTestTemplate : NamedEntity
{
    public string? Code { get; set; }
    public string? Category { get; set; }
    public string? SampleType { get; set; }
    public string? Unit { get; set; }
    public string? ReferenceRange { get; set; }
    /// <summary>
    /// The sex-specific ranges are separate strings next to ReferenceRange, and none is derived
    /// from another.
    /// </summary>
    public string? MaleReferenceRange { get; set; }
    public string? FemaleReferenceRange { get; set; }
    public string? PreparationInstructions { get; set; }
    public int? TurnaroundTimeHours { get; set; }
    public decimal Cost { get; set; }
    public int DisplayOrder { get; set; }
    public bool IsActive { get; set; } = true;
}
