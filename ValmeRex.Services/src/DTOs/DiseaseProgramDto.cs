/*
 * Describes a disease program with an optional duration and an enrollment count; IsActive defaults
 * to true.
 */
namespace ValmeRex.Services.DTOs;

public class DiseaseProgramDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? DiseaseType { get; set; }
    public int? DurationMonths { get; set; }
    public bool IsActive { get; set; } = true;
    public int EnrollmentCount { get; set; }
}
