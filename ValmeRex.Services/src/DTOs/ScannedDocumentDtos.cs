/*
 * Holds the read and create shapes of a scanned patient document. The read view adds the patient's
 * name, a DocumentScanStatus and the scan date, none of which the create input carries.
 * FileSizeBytes is a long, so sizes past the int range of about 2 GB fit.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ScannedDocumentDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public string FileName { get; set; } = string.Empty;
    public string? OriginalFileName { get; set; }
    public string? ContentType { get; set; }
    public long FileSizeBytes { get; set; }
    public DocumentScanStatus Status { get; set; }
    public string? Category { get; set; }
    public string? Description { get; set; }
    public DateTime ScannedDate { get; set; }
}

public class ScannedDocumentCreateDto
{
    public Guid PatientId { get; set; }
    public string FileName { get; set; } = string.Empty;
    public string? OriginalFileName { get; set; }
    public string? ContentType { get; set; }
    public long FileSizeBytes { get; set; }
    public string? Category { get; set; }
    public string? Description { get; set; }
}
