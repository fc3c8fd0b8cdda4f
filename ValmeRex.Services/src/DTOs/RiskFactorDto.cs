/*
 * Carries one risk factor with its weight and evaluation criteria. IsActive starts true, so a
 * newly built instance counts as active unless a caller sets it otherwise.
 */
namespace ValmeRex.Services.DTOs;

public class RiskFactorDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>RiskFactorCategory member name; anything else becomes Other.</summary>
    public string Category { get; set; } = string.Empty;
    public decimal Weight { get; set; }
    public string? Description { get; set; }
    public string? EvaluationCriteria { get; set; }
    public bool IsActive { get; set; } = true;
}
