/*
 * A named rule with a condition as text and as JSON, plus its type, severity, priority, message,
 * recommendation and suggested diagnosis.
 */
namespace ValmeRex.Data.Models;

public class ClinicalRule : NamedEntity
{
    public string Condition { get; set; } = string.Empty;
    public string? ConditionJson { get; set; }
    public bool IsActive { get; set; }
    public string Message { get; set; } = string.Empty;
    /// <summary>
    /// A plain int, and this class does not define whether a lower or higher value ranks first.
    /// </summary>
    public int Priority { get; set; }
    public string? Recommendation { get; set; }
    public ClinicalRuleType RuleType { get; set; }
    public ClinicalRuleSeverity Severity { get; set; }
    public string? Specialty { get; set; }
    public string? SuggestedDiagnosis { get; set; }
    public string? SuggestedIcdCode { get; set; }
}
