using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

/// <summary>
/// Where an investigation ordered in a visit stands, read from its lab or imaging order; the
/// result fields are filled once Stage is Ready.
/// </summary>
public class VisitOrderStatusDto
{
    public Guid VisitOrderId { get; set; }
    public Guid InvestigationId { get; set; }
    public InvestigationKind Kind { get; set; }
    public VisitOrderStage Stage { get; set; }
    public Guid? LabOrderId { get; set; }
    public Guid? ImagingOrderId { get; set; }
    public string? OrderNumber { get; set; }
    public string? Unit { get; set; }
    public string? ReferenceRange { get; set; }
    public string? Result { get; set; }
    public bool IsAbnormal { get; set; }
    public string? AbnormalFlag { get; set; }
    public DateTime? ResultDate { get; set; }
}
