/*
 * Imaging orders, from placing an order through recording its report. The using directive supplies
 * the modality, priority and status enums, and each enum gets a name property computed on read.
 * Creation and result entry use separate shapes.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ImagingOrderDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    /// <summary>
    /// OrderNumber, Status, dates and report fields are absent from the create DTO.
    /// </summary>
    public string OrderNumber { get; set; } = string.Empty;
    public DateTime OrderDate { get; set; }
    public ImagingModality Modality { get; set; }
    /// <summary>
    /// ModalityName, PriorityName and StatusName are enum member names from ToString, computed on
    /// read.
    /// </summary>
    public string ModalityName => Modality.ToString();
    public string? BodyPart { get; set; }
    public string? StudyName { get; set; }
    public Guid? ExaminationId { get; set; }
    public string? ClinicalIndication { get; set; }
    public string? SpecialInstructions { get; set; }
    public ImagingPriority Priority { get; set; }
    public string PriorityName => Priority.ToString();
    public ImagingOrderStatus Status { get; set; }
    public string StatusName => Status.ToString();
    public DateTime? PerformedDate { get; set; }
    public string? Findings { get; set; }
    public string? Impression { get; set; }
    public DateTime? ReportedDate { get; set; }
    public string? DicomStudyUid { get; set; }
    public string? AttachmentUrl { get; set; }
}

public class ImagingOrderCreateDto
{
    public Guid PatientId { get; set; }
    public Guid? ExaminationId { get; set; }
    public ImagingModality Modality { get; set; }
    public string? BodyPart { get; set; }
    public string? ClinicalIndication { get; set; }
    public string? SpecialInstructions { get; set; }
    public ImagingPriority Priority { get; set; }
}

/// <summary>
/// Identifies the order by OrderId and carries only report fields, so a result update cannot alter
/// modality, priority or patient.
/// </summary>
public class ImagingResultUpdateDto
{
    public Guid OrderId { get; set; }
    public string? Findings { get; set; }
    public string? Impression { get; set; }
    public string? DicomStudyUid { get; set; }
    public string? AttachmentUrl { get; set; }
}
