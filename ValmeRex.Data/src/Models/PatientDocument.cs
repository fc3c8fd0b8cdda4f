/*
 * Stores an uploaded file for a patient as bytes inside the record itself, with stored and
 * original names, content type, size, category, description, tags and upload time.
 */
namespace ValmeRex.Data.Models
{
    public class PatientDocument : BaseEntity
    {
        public Guid PatientId { get; set; }
        public Guid? ExaminationId { get; set; }
        public string FileName { get; set; } = string.Empty;
        public string OriginalFileName { get; set; } = string.Empty;
        public string ContentType { get; set; } = string.Empty;
        public long FileSize { get; set; }
        /// <summary>
        /// Starts as an empty array rather than null.
        /// </summary>
        public byte[] FileData { get; set; } = Array.Empty<byte>();
        public DocumentCategory Category { get; set; }
        public string? Description { get; set; }
        public string? Tags { get; set; }
        public DateTime UploadedAt { get; set; }
    }
}
