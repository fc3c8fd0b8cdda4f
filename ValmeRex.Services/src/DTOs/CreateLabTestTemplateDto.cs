/*
 * Input for defining a lab test: code, name, sample type and unit, reference ranges, cost,
 * turnaround in hours and preparation instructions.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CreateLabTestTemplateDto
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Category { get; set; }
    public string? SampleType { get; set; }
    public string? Unit { get; set; }
    /// <summary>
    /// The general range and the two sex-specific ranges are all optional free text.
    /// </summary>
    public string? ReferenceRange { get; set; }
    public string? MaleReferenceRange { get; set; }
    public string? FemaleReferenceRange { get; set; }
    public decimal Cost { get; set; }
    public int TurnaroundTimeHours { get; set; }
    public string? PreparationInstructions { get; set; }
}
