/*
 * A weighted risk factor in a category, with optional criteria text. IsActive starts true.
 */
namespace ValmeRex.Data.Models;

public class RiskFactor : BaseEntity
{
    public string Name { get; set; } = string.Empty;
    public RiskFactorCategory Category { get; set; }
    public decimal Weight { get; set; }
    public string? Description { get; set; }
    public string? EvaluationCriteria { get; set; }
    public bool IsActive { get; set; } = true;
}
