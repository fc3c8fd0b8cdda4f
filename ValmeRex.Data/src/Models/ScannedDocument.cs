/*
 * A scanned file kept for a patient: stored and original file names, content type, size in bytes,
 * category, scan date and scan status.
 */
namespace ValmeRex.Data.Models;

public class ScannedDocument : BaseEntity
{
    public Guid PatientId { get; set; }
    public virtual Patient Patient { get; set; } = null!;

    public string FileName { get; set; } = string.Empty;
    public string? OriginalFileName { get; set; }
    public string? ContentType { get; set; }
    public long FileSizeBytes { get; set; }
    public string? Category { get; set; }
    public string? Description { get; set; }
    public DateTime ScannedDate { get; set; }
    public DocumentScanStatus Status { get; set; }
}
