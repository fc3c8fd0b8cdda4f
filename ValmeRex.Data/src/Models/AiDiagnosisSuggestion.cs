/*
 * Stores one suggested diagnosis for a patient with its confidence, reasoning, model version and
 * whether it was accepted.
 */
namespace ValmeRex.Data.Models;

public class AiDiagnosisSuggestion : BaseEntity
{
    public Patient Patient { get; set; } = null!;
    public bool WasAccepted { get; set; }
    public Guid PatientId { get; set; }
    public Guid? ExaminationId { get; set; }
    public string SuggestedDiagnosis { get; set; } = string.Empty;
    public string? IcdCode { get; set; }
    /// <summary>
    /// A double with no range enforced in this class.
    /// </summary>
    public double ConfidenceScore { get; set; }
    public string? InputSummary { get; set; }
    public string? Reasoning { get; set; }
    public DateTime SuggestedAt { get; set; }
    public string? ModelVersion { get; set; }
}
