/*
 * Read shape for an orderable investigation, classed by the InvestigationKind enum, with an
 * optional ImagingModality and a link to a medical service. Lab-oriented fields such as SampleType
 * and ReferenceRange default to empty rather than null.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class MedicalInvestigationDto
{
    public string BodyPart { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public string? Description { get; set; }
    public Guid Id { get; set; }
    public bool IsActive { get; set; }
    public InvestigationKind Kind { get; set; }
    public Guid? MedicalServiceId { get; set; }
    public string MedicalServiceName { get; set; } = string.Empty;
    public ImagingModality? Modality { get; set; }
    public string Name { get; set; } = string.Empty;
    public decimal Price { get; set; }
    public string ReferenceRange { get; set; } = string.Empty;
    public string SampleType { get; set; } = string.Empty;
    public int? TurnaroundHours { get; set; }
    public string Unit { get; set; } = string.Empty;
}
