/*
 * Defines claim scrub rules for editing and for display. Both carry the same fields, and the
 * display shape adds ResultLevelName from the enum. RuleExpression is stored as plain text that
 * nothing here parses.
 */
using ValmeRex.Data.Models;

namespace ValmeRex.Services.DTOs;

public class ClaimScrubRuleCreateUpdateDto
{
    public Guid? Id { get; set; }
    public string? RuleName { get; set; }
    public string? Description { get; set; }
    public string? RuleExpression { get; set; }
    public ClaimScrubResult ResultLevel { get; set; }
    public string? ErrorMessage { get; set; }
    public bool IsActive { get; set; }
    /// <summary>
    /// SortOrder defaults to 0 and has no range enforced here.
    /// </summary>
    public int SortOrder { get; set; }
}

public class ClaimScrubRuleDto
{
    public Guid Id { get; set; }
    public string? RuleName { get; set; }
    public string? Description { get; set; }
    public string? RuleExpression { get; set; }
    public ClaimScrubResult ResultLevel { get; set; }
    public string? ErrorMessage { get; set; }
    public bool IsActive { get; set; }
    public int SortOrder { get; set; }
    public string ResultLevelName => ResultLevel.ToString();
}
