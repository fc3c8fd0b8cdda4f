/*
 * Links one patient to one recall campaign and tracks the due date, when the recall was sent and
 * answered, the contact method used, and how many attempts were made.
 */
namespace ValmeRex.Data.Models
{
    public class PatientRecall : BaseEntity
    {
        public Guid RecallCampaignId { get; set; }
        public Guid PatientId { get; set; }
        public RecallStatus Status { get; set; }
        public DateTime DueDate { get; set; }
        public DateTime? SentDate { get; set; }
        public DateTime? ResponseDate { get; set; }
        public string? ContactMethod { get; set; }
        public string? Notes { get; set; }
        public int AttemptCount { get; set; }

        public RecallCampaign RecallCampaign { get; set; } = null!;
        public Patient Patient { get; set; } = null!;
    }
}
