/*
 * Carries one uploaded file for a patient as raw bytes with its name, content type and descriptive
 * fields; FileData starts as an empty array rather than null.
 */
namespace ValmeRex.Services.DTOs;

public class DocumentUploadDto
{
    public Guid PatientId { get; set; }
    public string FileName { get; set; } = string.Empty;
    public string ContentType { get; set; } = string.Empty;
    public byte[] FileData { get; set; } = Array.Empty<byte>();
    public string? Category { get; set; }
    public string? Description { get; set; }
    public string? UploadedBy { get; set; }
    public bool IsConfidential { get; set; }
    public Guid? ExaminationId { get; set; }
    public string? Tags { get; set; }
}
