/*
 * One scored use of a scale for a patient, keeping the raw answers as JSON text plus total and
 * maximum scores.
 */
namespace ValmeRex.Data.Models;

public class AssessmentResult : BaseEntity
{
    public Patient Patient { get; set; } = null!;
    public Guid PatientId { get; set; }
    public Guid ScaleDefinitionId { get; set; }
    public Guid? ExaminationId { get; set; }
    public DateTime AssessmentDate { get; set; }
    public string? AnswersJson { get; set; }
    public int TotalScore { get; set; }
    /// <summary>
    /// Held per result, separately from ScaleDefinition.MaxScore.
    /// </summary>
    public int MaxScore { get; set; }
    public string? SeverityLabel { get; set; }
    public string? ClinicalNotes { get; set; }
    public AssessmentScaleDefinition ScaleDefinition { get; set; } = null!;
}
