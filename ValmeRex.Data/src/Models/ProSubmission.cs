/*
 * One patient's completed answers to a ProInstrument, stored as JSON with a decimal total score,
 * its interpretation and the optional administering employee.
 */
namespace ValmeRex.Data.Models
{
    public class ProSubmission : BaseEntity
    {
        public Guid PatientId { get; set; }
        public Guid ProInstrumentId { get; set; }
        public Guid? AdministeredByEmployeeId { get; set; }
        public string AnswersJson { get; set; } = string.Empty;
        /// <summary>
        /// TotalScore is stored as given, and nothing here computes it from AnswersJson.
        /// </summary>
        public decimal TotalScore { get; set; }
        public string? ScoreInterpretation { get; set; }
        public DateTime CompletedDate { get; set; }
        public string? Notes { get; set; }

        public Patient Patient { get; set; } = null!;
        public ProInstrument ProInstrument { get; set; } = null!;
        public Employee? AdministeredByEmployee { get; set; }
    }
}
