/*
 * Describes a stored patient document. It holds the stored and original file names, content type,
 * size, category, tags, a confidentiality flag and the upload time, and FileSizeDisplay turns the
 * byte count into text.
 */
namespace ValmeRex.Services.DTOs;

public class PatientDocumentDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid? ExaminationId { get; set; }
    public string FileName { get; set; } = string.Empty;
    public string OriginalFileName { get; set; } = string.Empty;
    public string ContentType { get; set; } = string.Empty;
    public long FileSize { get; set; }
    /// <summary>
    /// The size divided by 1024 until below 1024 or in GB, with at most two decimals: 1536 gives
    /// "1.5 KB".
    /// </summary>
    public string FileSizeDisplay
    {
        get
        {
            string[] sizes = { "B", "KB", "MB", "GB" };
            int order = 0;
            // A negative FileSize never enters the loop and prints in B, for example "-5 B".
            double len = FileSize;
            // The loop stops at GB, so larger sizes stay in GB: 2199023255552 bytes gives "2048
            // GB".
            while (len >= 1024 && order < sizes.Length - 1)
            {
                order++;
                len /= 1024;
            }
            // "0.##" rounds to two places and drops trailing zeros, so 1024 gives "1 KB", and the
            // decimal separator follows the current culture.
            return $"{len:0.##} {sizes[order]}";
        }
    }
    public string Category { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string? Tags { get; set; }
    public bool IsConfidential { get; set; }
    public DateTime UploadedAt { get; set; }
}
