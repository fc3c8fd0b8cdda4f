/*
 * Read shape of one imaging study for a patient. The ordering and reporting employees appear as
 * ids plus display names. Images and attachments appear only as counts, not as the items
 * themselves. Status is a free string that defaults to empty.
 */
namespace ValmeRex.Services.DTOs;

public class ImagingStudyDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid? ExaminationId { get; set; }
    public Guid? OrderedByEmployeeId { get; set; }
    public string? OrderedByName { get; set; }
    public string? StudyType { get; set; }
    public string? Modality { get; set; }
    public string? BodyPart { get; set; }
    public string? Description { get; set; }
    public string Status { get; set; } = string.Empty;
    public DateTime OrderedDate { get; set; }
    public DateTime? PerformedDate { get; set; }
    public string? AccessionNumber { get; set; }
    public string? Findings { get; set; }
    public string? Impression { get; set; }
    public Guid? ReportedByEmployeeId { get; set; }
    public string? ReportedByName { get; set; }
    public DateTime? ReportedDate { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// Plain counts only; the images themselves are not carried in this shape.
    /// </summary>
    public int ImageCount { get; set; }
    public int AttachmentCount { get; set; }
}
