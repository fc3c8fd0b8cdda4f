/*
 * Holds one investigation result for a patient: the name, order number, result, unit, reference
 * range, abnormal flag, date and InvestigationKind.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class PatientResultDto
{
    public string? AbnormalFlag { get; set; }
    public string Category { get; set; } = string.Empty;
    public DateTime Date { get; set; }
    public string Details { get; set; } = string.Empty;
    /// <summary>
    /// ImagingOrderId is a non-nullable Guid, while LabOrderId is nullable.
    /// </summary>
    public Guid ImagingOrderId { get; set; }
    /// <summary>
    /// IsAbnormal and AbnormalFlag are separate fields, and nothing here keeps them consistent.
    /// </summary>
    public bool IsAbnormal { get; set; }
    public InvestigationKind Kind { get; set; }
    public Guid? LabOrderId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string OrderNumber { get; set; } = string.Empty;
    public string? ReferenceRange { get; set; }
    public string Result { get; set; } = string.Empty;
    public string? Unit { get; set; }
}
