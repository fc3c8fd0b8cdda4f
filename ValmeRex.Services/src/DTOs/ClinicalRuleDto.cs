/*
 * One clinical rule with its condition, message, recommendation and suggested diagnosis.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ClinicalRuleDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string RuleType { get; set; } = string.Empty;
    public string Severity { get; set; } = string.Empty;
    public string Specialty { get; set; } = string.Empty;
    public string Condition { get; set; } = string.Empty;
    public string? Message { get; set; }
    public string Recommendation { get; set; } = string.Empty;
    public bool IsActive { get; set; }
    public int Priority { get; set; }
    public string SuggestedDiagnosis { get; set; } = string.Empty;
    public string SuggestedIcdCode { get; set; } = string.Empty;
    /// <summary>
    /// Category is an alias for RuleType with no storage of its own. Setting it to null stores an
    /// empty string, so reading it back returns an empty string, not null.
    /// </summary>
    public string? Category { get => RuleType; set => RuleType = value ?? string.Empty; }
}
