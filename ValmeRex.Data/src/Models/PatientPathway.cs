/*
 * Places a patient on a clinical pathway, with the current step number, start and end dates and
 * status.
 */
namespace ValmeRex.Data.Models
{
    public class PatientPathway : BaseEntity
    {
        public Guid PatientId { get; set; }
        public Guid ClinicalPathwayId { get; set; }
        /// <summary>
        /// No initializer, so it starts at 0.
        /// </summary>
        public int CurrentStep { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public PathwayStatus Status { get; set; }

        public Patient Patient { get; set; } = null!;
        public ClinicalPathway ClinicalPathway { get; set; } = null!;
    }
}
