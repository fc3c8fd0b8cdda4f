/*
 * Configures one loyalty tier: its minimum points, points multiplier, discount and descriptive
 * text.
 */
namespace ValmeRex.Data.Models;

public class LoyaltyTierConfig : BaseEntity
{
    public LoyaltyTier Tier { get; set; }
    public int MinPoints { get; set; }
    /// <summary>
    /// Defaults to 1 rather than 0.
    /// </summary>
    public decimal PointsMultiplier { get; set; } = 1;
    public decimal DiscountPercentage { get; set; }
    public string? Description { get; set; }
    public string? Benefits { get; set; }
}
