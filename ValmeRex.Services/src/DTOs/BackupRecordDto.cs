/*
 * One backup file's record: location, size, type, verification and encryption flags, status and an
 * optional error message.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class BackupRecordDto
{
    public Guid Id { get; set; }
    public string FileName { get; set; } = string.Empty;
    public string FilePath { get; set; } = string.Empty;
    /// <summary>
    /// The byte count and FileSizeFormatted are independent properties. Nothing here computes the
    /// text from the number, so whoever fills one must fill the other.
    /// </summary>
    public long FileSizeBytes { get; set; }
    public string FileSizeFormatted { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public DateTime BackupDate { get; set; }
    public string CreatedByUserName { get; set; } = string.Empty;
    public bool IsVerified { get; set; }
    public DateTime? VerifiedDate { get; set; }
    public bool IsEncrypted { get; set; }
    public string? Notes { get; set; }
    public string DatabaseVersion { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string? ErrorMessage { get; set; }
}
