using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

/// <summary>
/// One stored diagnosis suggestion with its code, confidence, reasoning and model version, plus
/// whether it was accepted. ExaminationId and InputSummary may be null, while the diagnosis, code,
/// reasoning and model version default to empty strings.
/// </summary>
public class AiDiagnosisSuggestionDto
{
    public Guid Id { get; set; }
    public Guid PatientId { get; set; }
    public string? PatientName { get; set; }
    public Guid? ExaminationId { get; set; }
    public string SuggestedDiagnosis { get; set; } = string.Empty;
    public string IcdCode { get; set; } = string.Empty;
    public double ConfidenceScore { get; set; }
    public string? InputSummary { get; set; }
    public string Reasoning { get; set; } = string.Empty;
    public bool WasAccepted { get; set; }
    public DateTime SuggestedAt { get; set; }
    public string ModelVersion { get; set; } = string.Empty;
}
