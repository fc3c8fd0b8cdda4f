/*
 * One send of an e-prescription to a pharmacy, tracking its status, retry count, acknowledgment
 * time and any error.
 */
namespace ValmeRex.Data.Models
{
    public class PharmacyTransmission : BaseEntity
    {
        public Guid EPrescriptionId { get; set; }
        /// <summary>
        /// PharmacyId holds a string, while the other references in these models are Guids.
        /// </summary>
        public string PharmacyId { get; set; } = string.Empty;
        public string PharmacyName { get; set; } = string.Empty;
        public DateTime SentDate { get; set; }
        public PharmacyTransmissionStatus Status { get; set; }
        public int RetryCount { get; set; }
        public DateTime? AcknowledgedDate { get; set; }
        public string? ErrorMessage { get; set; }
    }
}
