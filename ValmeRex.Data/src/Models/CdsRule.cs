/*
 * A decision-support rule with a trigger condition as text, a severity and message for its alerts,
 * a recommended action and an active flag.
 */
namespace ValmeRex.Data.Models;

public class CdsRule : BaseEntity
{
    public string? RuleName { get; set; }
    public string? Description { get; set; }
    public string? TriggerCondition { get; set; }
    public CdsAlertSeverity Severity { get; set; }
    public string? AlertMessage { get; set; }
    public string? RecommendedAction { get; set; }
    public string? Category { get; set; }
    public bool IsActive { get; set; }
}
