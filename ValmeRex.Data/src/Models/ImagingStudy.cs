/*
 * Tracks an imaging study from order to report. It holds the type, modality, body part, accession
 * number and status, the ordered, performed and reported dates, and the ordering and reporting
 * employees. It also holds findings, impression and Attachments.
 */
namespace ValmeRex.Data.Models;

public class ImagingStudy : BaseEntity
{
    public Guid PatientId { get; set; }
    public Guid? ExaminationId { get; set; }
    public string? StudyType { get; set; }
    public string? Modality { get; set; }
    public string? BodyPart { get; set; }
    public string? Description { get; set; }
    public string? AccessionNumber { get; set; }
    public ImagingStudyStatus Status { get; set; }
    /// <summary>
    /// OrderedDate is required, while the performed and reported dates are nullable.
    /// </summary>
    public DateTime OrderedDate { get; set; }
    public Guid? OrderedByEmployeeId { get; set; }
    public DateTime? PerformedDate { get; set; }
    public DateTime? ReportedDate { get; set; }
    public Guid? ReportedByEmployeeId { get; set; }
    public string? Findings { get; set; }
    public string? Impression { get; set; }
    /// <summary>
    /// ImageCount is a stored number, kept apart from the Attachments list.
    /// </summary>
    public int ImageCount { get; set; }
    public string? Notes { get; set; }

    public virtual Patient? Patient { get; set; }
    public virtual Employee? OrderedByEmployee { get; set; }
    public virtual Employee? ReportedByEmployee { get; set; }
    /// <summary>
    /// Attachments starts as an empty list.
    /// </summary>
    public virtual ICollection<ImagingAttachment> Attachments { get; set; } = new List<ImagingAttachment>();
}
