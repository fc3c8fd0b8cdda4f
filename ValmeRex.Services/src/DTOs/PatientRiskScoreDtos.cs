/*
 * PatientRiskScoreDto reads back a risk assessment: its score, level, factors as JSON text,
 * recommendations, who assessed it and when the next one is due. PatientRiskScoreCreateDto records
 * a new assessment.
 */
namespace ValmeRex.Services.DTOs;

public class PatientRiskScoreDto
{
    public Guid? AssessedByEmployeeId { get; set; }
    public string? AssessedByName { get; set; }
    public DateTime AssessmentDate { get; set; }
    public string FactorsJson { get; set; } = string.Empty;
    public Guid Id { get; set; }
    public DateTime? NextAssessmentDate { get; set; }
    public string? Notes { get; set; }
    public decimal OverallScore { get; set; }
    public Guid PatientId { get; set; }
    public string PatientName { get; set; } = string.Empty;
    public string? Recommendations { get; set; }
    /// <summary>
    /// RiskLevel is text kept beside the numeric score, and nothing here derives one from the
    /// other.
    /// </summary>
    public string RiskLevel { get; set; } = string.Empty;
}

public class PatientRiskScoreCreateDto
{
    public Guid? AssessedByEmployeeId { get; set; }
    public string FactorsJson { get; set; } = string.Empty;
    public DateTime? NextAssessmentDate { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// OverallScore is a double here but a decimal on PatientRiskScoreDto, so copying one into the
    /// other needs an explicit conversion, which C# requires between double and decimal.
    /// </summary>
    public double OverallScore { get; set; }
    public Guid PatientId { get; set; }
    public string? Recommendations { get; set; }
    public string RiskLevel { get; set; } = string.Empty;
}
