/*
 * Defines CDS rules for editing and for display. Both shapes share the same fields, and the
 * display shape adds SeverityName. TriggerCondition is a free string that nothing here parses.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class CdsRuleCreateUpdateDto
{
    /// <summary>
    /// Nullable, so an edit request may omit the identifier.
    /// </summary>
    public Guid? Id { get; set; }
    public string? RuleName { get; set; }
    public string? Description { get; set; }
    public string? TriggerCondition { get; set; }
    public CdsAlertSeverity Severity { get; set; }
    public string? AlertMessage { get; set; }
    public string? RecommendedAction { get; set; }
    public string? Category { get; set; }
    public bool IsActive { get; set; }
}

public class CdsRuleDto
{
    public Guid Id { get; set; }
    public string? RuleName { get; set; }
    public string? Description { get; set; }
    public string? TriggerCondition { get; set; }
    public CdsAlertSeverity Severity { get; set; }
    public string? AlertMessage { get; set; }
    public string? RecommendedAction { get; set; }
    public string? Category { get; set; }
    public bool IsActive { get; set; }
    /// <summary>
    /// Derived from Severity on every read, so it cannot drift from it.
    /// </summary>
    public string SeverityName => Severity.ToString();
}
