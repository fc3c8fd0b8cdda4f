/*
 * Named recall campaign with an interval in days, an optional message template and an active flag;
 * the per-patient entries it owns are listed in Recalls.
 */
namespace ValmeRex.Data.Models
{
    public class RecallCampaign : BaseEntity
    {
        public string Name { get; set; } = string.Empty;
        public RecallType Type { get; set; }
        public string? Description { get; set; }
        public string? MessageTemplate { get; set; }
        public int RecallIntervalDays { get; set; }
        public bool IsActive { get; set; } = true;
        public DateTime? LastRunDate { get; set; }

        public ICollection<PatientRecall> Recalls { get; set; } = new List<PatientRecall>();
    }
}
