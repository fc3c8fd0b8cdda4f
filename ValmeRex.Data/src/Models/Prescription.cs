/*
 * A prescription written during an examination. The medication and its usage are optional links,
 * and Duration is a plain integer count.
 */
namespace ValmeRex.Data.Models
{
    public class Prescription : BaseEntity
    {
        public Guid ExaminationId { get; set; }
        public Guid? MedicationId { get; set; }
        public Guid? MedicationUsageId { get; set; }
        public int Duration { get; set; }
        public string? Notes { get; set; }

        public Examination Examination { get; set; } = null!;
        public Medication? Medication { get; set; }
        public MedicationUsage? MedicationUsage { get; set; }
    }
}
