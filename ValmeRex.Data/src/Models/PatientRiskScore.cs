/*
 * Stores a risk assessment for a patient: a double score, a risk level, factors as JSON,
 * recommendations, assessment dates and the assessing employee.
 */
namespace ValmeRex.Data.Models
{
    public class PatientRiskScore : BaseEntity
    {
        public Guid PatientId { get; set; }
        public double OverallScore { get; set; }
        /// <summary>
        /// Stored next to OverallScore, not derived from it here.
        /// </summary>
        public RiskLevel RiskLevel { get; set; }
        public string? FactorsJson { get; set; }
        public string? Recommendations { get; set; }
        public DateTime AssessmentDate { get; set; }
        public DateTime? NextAssessmentDate { get; set; }
        public Guid? AssessedByEmployeeId { get; set; }
        public string? Notes { get; set; }

        public Patient Patient { get; set; } = null!;
        public Employee? AssessedByEmployee { get; set; }
    }
}
