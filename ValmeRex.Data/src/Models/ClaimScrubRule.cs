/*
 * A claim check rule with a text expression, the result level and message it yields, a sort order
 * and an active flag.
 */
namespace ValmeRex.Data.Models;

public class ClaimScrubRule : BaseEntity
{
    public bool IsActive { get; set; }
    public int SortOrder { get; set; }
    public string? RuleName { get; set; }
    public string? Description { get; set; }
    public string? RuleExpression { get; set; }
    public ClaimScrubResult ResultLevel { get; set; }
    public string? ErrorMessage { get; set; }
}
