/*
 * A patient's pregnancy record: dates, obstetric counts, blood type, status and delivery details,
 * plus its antenatal visits.
 */
namespace ValmeRex.Data.Models
{
    public class Pregnancy : BaseEntity
    {
        public Guid PatientId { get; set; }
        /// <summary>
        /// Lmp and Edd are stored separately, and nothing here derives one from the other.
        /// </summary>
        public DateTime Lmp { get; set; }
        public DateTime Edd { get; set; }
        public int Gravida { get; set; }
        public int Para { get; set; }
        public int Abortions { get; set; }
        public string? BloodType { get; set; }
        public string? RhFactor { get; set; }
        public PregnancyStatus Status { get; set; }
        public string? RiskFactors { get; set; }
        public string? Notes { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public string? DeliveryType { get; set; }
        public string? DeliveryOutcome { get; set; }

        public Patient Patient { get; set; } = null!;
        /// <summary>
        /// AntenatalVisits starts as an empty list, so it is not null on a new instance.
        /// </summary>
        public ICollection<AntenatalVisit> AntenatalVisits { get; set; } = new List<AntenatalVisit>();
    }
}
