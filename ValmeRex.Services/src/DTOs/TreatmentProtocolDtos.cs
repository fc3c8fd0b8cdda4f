/*
 * Describes a reusable treatment protocol for a condition as an ordered list of steps. Each step
 * has a position, a day offset, a free-text step type and whether it is required. Steps start as
 * an empty list.
 */
namespace ValmeRex.Services.DTOs;

public class TreatmentProtocolDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? Condition { get; set; }
    public bool IsActive { get; set; } = true;
    public List<TreatmentProtocolStepDto> Steps { get; set; } = new();
}

public class TreatmentProtocolStepDto
{
    public Guid Id { get; set; }
    /// <summary>
    /// Orders the steps within the protocol; the list itself is not sorted by this class.
    /// </summary>
    public int StepOrder { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int DaysFromStart { get; set; }
    public string? StepType { get; set; }
    public bool IsRequired { get; set; }
}
