/*
 * A patient photo with file details, body region or tooth, type, capture details and annotations,
 * optionally tied to an examination, a document or a linked photo.
 */
namespace ValmeRex.Data.Models;

public class ClinicalPhoto : BaseEntity
{
    public Guid PatientId { get; set; }
    public Guid? ExaminationId { get; set; }
    public Guid? DocumentId { get; set; }
    public string? FileName { get; set; }
    public string? ContentType { get; set; }
    /// <summary>
    /// An int, so sizes are limited to about 2 GB.
    /// </summary>
    public int FileSize { get; set; }
    public string? BodyRegion { get; set; }
    public string? ToothNumber { get; set; }
    public string? Description { get; set; }
    public string? PhotoType { get; set; }
    public Guid? LinkedPhotoId { get; set; }
    public DateTime CapturedDate { get; set; }
    public Guid? CapturedByEmployeeId { get; set; }
    public string? Annotations { get; set; }
    public Employee? CapturedByEmployee { get; set; }
}
